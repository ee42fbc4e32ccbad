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
			PlayerLoop.Reset();
		}

		[Fact]
		public void InitFindsTheLevelsDialogAndPlayDialogShowsItsLine()
		{
			GameObject prefab = new GameObject("LOC_Intro");
			prefab.SetActive(false);
			DialogDefinition intro = prefab.AddComponent<DialogDefinition>();
			intro.id = "LOC_Intro";
			intro.centered = true;
			intro.lines.Add(new DialogDefinition.DialogLine { defaultLine = new DialogDefinition.DialogTargetLine { text = "Wolves at the gate" } });
			AssetFiles.AddPrefab("Dialog/Level1/LOC_Intro", prefab);
			// The centre renderer's line prefab: its texts, and the group it fades on its own object.
			DialogSystem dialogs = MenuScene.Add<DialogSystem>("DialogSystem", d =>
			{
				UnityEngine.Object.DestroyImmediate(d.centerDialogRenderer.dialogLinePrefab.gameObject);
				d.centerDialogRenderer.dialogLinePrefab = MenuScene.Add<DialogLineUI>("DialogLine", l => l.canvasGroup = l.gameObject.AddComponent<CanvasGroup>(), d.centerDialogRenderer.transform);
			});
			PlayerLoop.Step();

			dialogs.Init("Level1");
			dialogs.PlayDialog("Intro");
			PlayerLoop.RunFrames(60);

			Assert.Same(intro, dialogs.CurrentDialog);
			Assert.True(dialogs.IsPlaying);
			Assert.Equal("*Wolves at the gate", dialogs.centerDialogRenderer.GetComponentInChildren<DialogLineUI>().dialogText.text);
		}
	}
}
