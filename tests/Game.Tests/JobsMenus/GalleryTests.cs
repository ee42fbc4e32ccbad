/*
 * Tests the extras gallery and the popups it opens: the tablets list, the media viewer and a
 * tutorial card. Unlocks are cleared before boot and again after cleanup, so found-tablet flags
 * from one test cannot reach the next. Tests that need their own notes give them inline through
 * NoteManager.Init, and popups are registered with MenuScene.Prefab so the game finds them by
 * path, with the setup callback adding the pieces the prefab would carry.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J10: the tablets gallery lists the found tablets of the notes data, and opening one marks it
	// read in profile 0's save; a tutorial card's reveal.
	public class GalleryTests : IDisposable
	{
		readonly string saves;

		public GalleryTests()
		{
			PlayerLoop.Reset();
			// Cleared before Boot, since Boot initialises the unlock manager from profile 0.
			GameStatics.ClearUnlocks();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
			GameStatics.ClearUnlocks();
		}

		[Fact]
		public void OpeningAFoundTabletMarksItReadInTheSave()
		{
			// The flag is set before the page opens, so the list built on its first showing
			// includes tablet_1.
			UnlockManager.Instance.SetUnlockPref("tablet_1_found", true);
			TabletPopup popup = MenuScene.Prefab<TabletPopup>("Res/TabletPopup_Data", p =>
			{
				p.textContentTemplate.gameObject.AddComponent<Text>();
				p.closeButton.gameObject.AddComponent<Button>();
			});
			// The popup instance is made from the registered prefab before the page opens.
			SceneManagerAssetBundle<TabletPopup>.GetInstanceFromPrefab(popup.gameObject);
			MenuManager menu = MenuScene.Add<MenuManager>("Extras");
			SubMenuExtrasTablets tablets = MenuScene.Add<SubMenuExtrasTablets>("Tablets", p => p.parent = menu, menu.transform);
			menu.states.Add(tablets);
			menu.GotoState(tablets);
			PlayerLoop.RunFrames(5);

			TabletMenuItem[] items = tablets.factsGroup.GetComponentsInChildren<TabletMenuItem>();
			// Only one tablet is found, so the list must hold exactly one item.
			TabletMenuItem item = Assert.Single(items);
			Assert.Equal("tablet_1", item.note.id);
			tablets.OpenTablet(item);
			PlayerLoop.RunFrames(5);

			// Reloading profiles from disk shows the read flag was saved under ReadPrefix plus the
			// tablet's id, not just held in memory.
			UserProfilesManager.Instance.LoadAll();
			Assert.True(UserProfilesManager.Instance.GetProfile(0).GetBool(NoteManager.ReadPrefix + "tablet_1", false));
		}

		// A tablet found after the list was built gets no item there; a language change keeps
		// each item on its own tablet.
		[Fact]
		public void ALanguageChangeAfterATabletIsFoundKeepsEachItemOnItsTablet()
		{
			// tablet_1 needs the tablet_1 unlock, which is not yet set; tablet_2 has no UnlockID,
			// so only tablet_2 gets an item when the list is first built.
			NoteManager.Init("[{\"ID\": \"tablet_1\", \"Type\": \"Tablet\", \"Title\": \"NOTE_TYPE_TABLET\", \"UnlockID\": \"tablet_1\", \"ShowInMenus\": true}, {\"ID\": \"tablet_2\", \"Type\": \"Tablet\", \"Title\": \"NOTE_TYPE_TABLET\", \"ShowInMenus\": true}]");
			MenuManager menu = MenuScene.Add<MenuManager>("Extras");
			SubMenuExtrasTablets tablets = MenuScene.Add<SubMenuExtrasTablets>("Tablets", p => p.parent = menu, menu.transform);
			menu.states.Add(tablets);
			menu.GotoState(tablets);
			PlayerLoop.RunFrames(5);

			// The flag is set only after the list was built, then the panel is shown again under
			// another language.
			UnlockManager.Instance.SetUnlockPref("tablet_1_found", true);
			LanguageUtils.CurrentLanguage = SystemLanguage.Japanese;
			tablets.ShowPanel();
			// The language is put back right after, since it is shared by every test.
			LanguageUtils.CurrentLanguage = SystemLanguage.English;

			// tablet_1 still gets no item, and the one item must still point at tablet_2.
			TabletMenuItem item = Assert.Single(tablets.factsGroup.GetComponentsInChildren<TabletMenuItem>());
			Assert.Equal("tablet_2", item.note.id);
		}

		// Paging on from a video to a picture leaves the viewer open on the picture.
		[Fact]
		public void TheMediaViewerStaysOpenOnAPicturePagedToFromAVideo()
		{
			// Three notes in order: picture, video, picture, so paging from video_1 to art_2 goes
			// from a video to a picture.
			NoteManager.Init("[{\"ID\": \"art_1\", \"Type\": \"ConceptArt\", \"Title\": \"art_1\"}, {\"ID\": \"video_1\", \"Type\": \"Cutscene\", \"Title\": \"video_1\"}, {\"ID\": \"art_2\", \"Type\": \"ConceptArt\", \"Title\": \"art_2\"}]");
			MenuScene.Prefab<MediaPopup>("MediaPopup_Data", p =>
			{
				p.gameObject.AddComponent<Canvas>();
				p.bottomBarBackground = p.gameObject.AddComponent<Image>();
			});
			MediaPopup popup = SceneManagerResource<MediaPopup>.Instance;
			popup.OpenMedia("art_1");
			popup.SkipToMedia("video_1");
			PlayerLoop.RunFrames(5);
			popup.SkipToMedia("art_2");
			// 90 frames, about 1.5 s, and the viewer must still exist.
			PlayerLoop.RunFrames(90);
			Assert.True(SceneManagerResource<MediaPopup>.Exists);
		}

		// A tutorial card's divider glow fades in at 0.4 s (and out at about 1.07 s).
		[Fact]
		public void ATutorialCardsDividerGlowFadesIn()
		{
			// One tip note tagged as a tutorial, which OpenTabletIndex shows as a tutorial card.
			NoteManager.Init("[{\"ID\": \"tutorial_rage\", \"Type\": \"Tip\", \"Title\": \"TUTORIAL_RAGE\", \"Tags\": \"tutorial\"}]");
			TabletPopup popup = SceneManagerAssetBundle<TabletPopup>.GetInstanceFromPrefab(MenuScene.Prefab<TabletPopup>("Res/TabletPopup_Data", p =>
			{
				p.closeButton.gameObject.AddComponent<Button>();
				foreach (Graphic g in new Graphic[] { p.tutorialPanels.background, p.tutorialPanels.titleText, p.tutorialPanels.subtitleText, p.tutorialPanels.closeText })
					g.gameObject.AddComponent<ScreenAlphaReveal>();
			}).gameObject);
			popup.OpenTabletIndex("tutorial_rage");
			// 40 frames is about 0.67 s, after the 0.4 s fade-in and before the 1.07 s fade-out,
			// so the glow is at full alpha.
			PlayerLoop.RunFrames(40);
			Assert.Equal(1f, popup.tutorialPanels.dividerGlow.color.a);
		}
	}
}
