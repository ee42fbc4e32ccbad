using System;
using Game.Tests.JobsMenus;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J26: a level's dialogs are the DialogDefinition prefabs under Resources/Dialog/<level>: Init
	// finds them and PlayDialog shows the dialog's line.
	public class DialogTests : IDisposable
	{
		public DialogTests()
		{
			PlayerLoop.Reset();
		}

		public void Dispose()
		{
			GlobalVariables.pauseMenuActive = true;
			PlayerLoop.Reset();
		}

		// A centred dialog prefab with one line, at Resources/<path>/<id>.
		internal static DialogDefinition Dialog(string path, string id, DialogDefinition.DialogLine line)
		{
			GameObject prefab = new GameObject(id);
			prefab.SetActive(false);
			DialogDefinition dialog = prefab.AddComponent<DialogDefinition>();
			dialog.id = id;
			dialog.centered = true;
			dialog.lines.Add(line);
			AssetFiles.AddPrefab(path + "/" + id, prefab);
			return dialog;
		}

		// The centre renderer's line prefab: its texts, and the group it fades on its own object.
		internal static void CentreLine(DialogSystem d)
		{
			UnityEngine.Object.DestroyImmediate(d.centerDialogRenderer.dialogLinePrefab.gameObject);
			d.centerDialogRenderer.dialogLinePrefab = MenuScene.Add<DialogLineUI>("DialogLine", l => l.canvasGroup = l.gameObject.AddComponent<CanvasGroup>(), d.centerDialogRenderer.transform);
		}

		static DialogSystem MakeDialogSystem()
		{
			DialogSystem dialogs = MenuScene.Add<DialogSystem>("DialogSystem", CentreLine);
			PlayerLoop.Step();
			return dialogs;
		}

		[Fact]
		public void InitFindsTheLevelsDialogAndPlayDialogShowsItsLine()
		{
			DialogDefinition intro = Dialog("Dialog/Level1", "LOC_Intro", new DialogDefinition.DialogLine { defaultLine = new DialogDefinition.DialogTargetLine { text = "Wolves at the gate" } });
			DialogSystem dialogs = MakeDialogSystem();

			dialogs.Init("Level1");
			dialogs.PlayDialog("Intro");
			PlayerLoop.RunFrames(60);

			Assert.Same(intro, dialogs.CurrentDialog);
			Assert.True(dialogs.IsPlaying);
			Assert.Equal("*Wolves at the gate", dialogs.centerDialogRenderer.GetComponentInChildren<DialogLineUI>().dialogText.text);
		}

		// A blank line fades the line before it out; a next line that comes before that fade ends
		// still lets it fade out.
		[Fact]
		public void ALineFadingOutBehindABlankLineFadesOutWhenTheNextLineComes()
		{
			DialogDefinition dialog = Dialog("Dialog/Level1", "LOC_Gate", new DialogDefinition.DialogLine { defaultLine = new DialogDefinition.DialogTargetLine { text = "Wolves at the gate" } });
			dialog.lines.Add(new DialogDefinition.DialogLine { blankLine = true, defaultLine = new DialogDefinition.DialogTargetLine() });
			dialog.lines.Add(new DialogDefinition.DialogLine { defaultLine = new DialogDefinition.DialogTargetLine { text = "Hold the line" } });
			DialogSystem dialogs = MakeDialogSystem();

			dialogs.Init("Level1");
			dialogs.PlayDialog("Gate");
			PlayerLoop.RunFrames(60);
			DialogLineUI first = dialogs.centerDialogRenderer.GetComponentInChildren<DialogLineUI>();
			dialogs.IncrementLine();
			PlayerLoop.RunFrames(5);
			dialogs.IncrementLine();
			PlayerLoop.RunFrames(60);

			Assert.False(first.gameObject.activeSelf);
		}

		// A side renderer's line prefab (as the centre's) and its three slots.
		static void SideLines(DialogActorRenderer r)
		{
			UnityEngine.Object.DestroyImmediate(r.dialogLinePrefab.gameObject);
			r.dialogLinePrefab = MenuScene.Add<DialogLineUI>("DialogLine", l => l.canvasGroup = l.gameObject.AddComponent<CanvasGroup>(), r.transform);
			r.targets = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				r.targets[i] = new GameObject("Slot" + i).transform;
				r.targets[i].SetParent(r.transform, false);
			}
		}

		static DialogDefinition.DialogLine Line(string text, bool onLeft)
		{
			return new DialogDefinition.DialogLine { canSkip = true, onLeft = onLeft, defaultLine = new DialogDefinition.DialogTargetLine { text = text } };
		}

		// Speakers take turns (the silent side is cleared each line); once the lines have moved,
		// one press shows the next line.
		[Fact]
		public void WhenSpeakersTakeTurnsOnePressShowsTheNextLineOnceTheLinesHaveMoved()
		{
			DialogDefinition dialog = Dialog("Dialog/Level1", "LOC_Talk", Line("Who goes there", true));
			dialog.centered = false;
			dialog.lines.Add(Line("A friend", false));
			dialog.lines.Add(Line("Pass, friend", true));
			MenuScene.Add<EnemyHUDManager>("EnemyHUDManager");
			DialogSystem dialogs = MenuScene.Add<DialogSystem>("DialogSystem", d =>
			{
				CentreLine(d);
				SideLines(d.leftDialogRenderer);
				SideLines(d.rightDialogRenderer);
			});
			PlayerLoop.Step();

			dialogs.Init("Level1");
			dialogs.PlayDialog("Talk");
			PlayerLoop.RunFrames(60);
			dialogs.IncrementLine();
			PlayerLoop.RunFrames(60);
			dialogs.IncrementLine();
			PlayerLoop.RunFrames(60);

			Assert.Contains(dialogs.leftDialogRenderer.GetComponentsInChildren<DialogLineUI>(), l => l.dialogText.text == "*Pass, friend");
		}

		// A new line's default minSkipDelay (half a second) must pass before the player may skip it.
		[Fact]
		public void ALineCanBeSkippedOnlyAfterItsMinimumDelay()
		{
			DialogDefinition.DialogTargetLine text = DialogDefinition.CreateTargetLine();
			text.text = "Hold the line";
			Dialog("Dialog/Level1", "LOC_Hold", new DialogDefinition.DialogLine { canSkip = true, defaultLine = text });
			DialogSystem dialogs = MakeDialogSystem();
			GlobalVariables.pauseMenuActive = false; // as in a running level

			dialogs.Init("Level1");
			dialogs.PlayDialog("Hold");
			PlayerLoop.RunFrames(10);
			Assert.False(dialogs.CanSkip);
			PlayerLoop.RunFrames(30);
			Assert.True(dialogs.CanSkip);
		}
	}
}
