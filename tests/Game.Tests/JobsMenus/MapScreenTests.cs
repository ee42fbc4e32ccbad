using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J13: the campaign map: after the camera-in, a click on the first level's marker opens its
	// preview and Start loads the level.
	public class MapScreenTests : IDisposable
	{
		readonly string saves;

		public MapScreenTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
		}

		// The map scene with three level markers; without an intro sequence the camera-in is a
		// half-second tween.
		static MapScreenNew OpenMap(bool introSequence)
		{
			CampaignSession session = CampaignSession.Create(false, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			SceneManager.LoadScene(GlobalConstants.MapScene);
			PlayerLoop.Step();
			return MenuScene.Add<MapScreenNew>("MapScreen", m =>
			{
				if (introSequence)
					m.introSequence.Duration = 0.5f;
				else
					m.introSequence = null;
				m.introTime = 0.5f;
				m.scrollRect.gameObject.AddComponent<DragDispatcher>();
				ButtonFlash flash = m.selectButton.gameObject.AddComponent<ButtonFlash>();
				flash.reveal = new GameObject("Reveal", typeof(RectTransform), typeof(Image)).AddComponent<ScreenAlphaReveal>();
				flash.reveal.transform.SetParent(flash.transform, false);
				string[] levels = { "Level 1", "Level 2", "Level 3" };
				m.levelMarkers = new LevelMapPoint[levels.Length];
				for (int i = 0; i < levels.Length; i++)
					m.levelMarkers[i] = MenuScene.Add<LevelMapPoint>("Marker" + i, p => { p.levelName = levels[i]; p.mapPointType = MapPointType.Level; p.targetColorGraphic = p.gameObject.AddComponent<Image>(); }, m.poiParent);
			});
		}

		[Fact]
		public void ClickingTheFirstLevelsMarkerAndStartLoadsTheLevel()
		{
			MapScreenNew map = OpenMap(false);
			PlayerLoop.RunFrames(120);

			map.OnMapMarkerClicked(map.levelMarkers[0]);
			PlayerLoop.RunFrames(120);
			map.OnStartClick();

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Level1", 600));
			Assert.Equal("Level 1", GlobalVariables.CurrentLevelInfo.levelName);
		}

		// The intro sequence's end hands the map to the player as the camera-in tween's end does.
		[Fact]
		public void AfterTheIntroSequenceTheMapTakesClicks()
		{
			MapScreenNew map = OpenMap(true);
			PlayerLoop.RunFrames(60);

			map.OnMapMarkerClicked(map.levelMarkers[0]);
			PlayerLoop.RunFrames(120);
			map.OnStartClick();

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Level1", 600));
		}

		// Back from the last level with progress past the last marker: a plain return to its marker.
		[Fact]
		public void ReturningFromTheLastLevelCentresTheMapOnItsMarker()
		{
			MapScreenNew map = OpenMap(false);
			CampaignSession session = (CampaignSession)GlobalVariables.gameSession;
			session.progress = 3;
			session.shouldShowMapProgress = true;
			GlobalVariables.CurrentLevelInfo = LevelManifest.Instance.GetLevelFromName("Level 3");
			map.levelMarkers[2].transform.localPosition = new Vector3(300f, 0f, 0f);
			PlayerLoop.RunFrames(2);
			Assert.Equal(-300f, map.mapChild.localPosition.x);
		}
	}
}
