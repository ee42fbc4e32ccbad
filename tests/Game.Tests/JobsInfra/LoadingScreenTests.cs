// J02: a LoadScene trigger handler changes scene through the loading screen: fade to black, the
// Empty scene, the level's background, title and a tip, the target scene, then the screen goes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class LoadingScreenTests : IDisposable
{
	readonly List<string> loaded = new List<string>();

	public LoadingScreenTests()
	{
		PlayerLoop.Reset();
		// The loading screen waits for these popups' preloads; an earlier run's were never finished.
		ClearPreload(typeof(SceneManagerAssetBundle<PauseMenu>));
		ClearPreload(typeof(SceneManagerAssetBundle<TabletPopup>));
		ClearPreload(typeof(SceneManagerAssetBundle<ScoreScreenUI>));
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	public void Dispose()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		PlayerLoop.Reset();
	}

	static void ClearPreload(Type singleton)
	{
		singleton.GetField("_prefabRequest", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		loaded.Add(scene.name);
	}

	// What Resources/LoadingScreen_Data holds: the screen and the groups, images and texts it fades and fills.
	static void AddLoadingScreenPrefab()
	{
		GameObject prefab = new GameObject("LoadingScreen_Data");
		prefab.SetActive(false);
		LoadingScreen screen = prefab.AddComponent<LoadingScreen>();
		screen.groupContent = Child<CanvasGroup>(prefab, "Content");
		screen.groupFade = Child<CanvasGroup>(prefab, "Fade");
		screen.backgroundImage = Child<Image>(screen.groupContent.gameObject, "Background");
		screen.logoImage = Child<Image>(screen.groupContent.gameObject, "Logo");
		screen.overlaySpinnerImage = Child<Image>(prefab, "Spinner");
		screen.levelLabelText = Child<Text>(screen.groupContent.gameObject, "LevelLabel");
		screen.titleText = Child<Text>(screen.groupContent.gameObject, "Title");
		screen.tipText = Child<Text>(screen.groupContent.gameObject, "Tip");
		screen.loadingWarningObject = Child<Text>(screen.groupContent.gameObject, "LoadingWarning").gameObject;
		screen.loadingWarningObject.SetActive(false);
		AssetFiles.AddPrefab("LoadingScreen_Data", prefab);
	}

	static void Manifest()
	{
		LevelManifest.LevelInfo level = new LevelManifest.LevelInfo { levelName = "The Forest", sceneName = "Level1", loadingImage = "Loading/forest_bg", introVideos = new string[0], outroVideos = new string[0] };
		typeof(LevelManifest).GetField("levelList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, new List<LevelManifest.LevelInfo> { level });
		typeof(LevelManifest).GetField("arenaList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, new List<LevelManifest.ArenaInfo>());
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	[Fact]
	public void LoadSceneTriggerGoesThroughEmptySceneShowingLevelBackgroundAndTip()
	{
		Manifest();
		Sprite forest = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), Vector2.zero);
		forest.name = "forest_bg";
		SpriteReferenceManager backgrounds = new GameObject("LoadingScreensReferenceManager").AddComponent<SpriteReferenceManager>();
		backgrounds.sprites = new Sprite[] { forest };
		LoadingScreen.LoadAllBackgroundImages(backgrounds);

		AddLoadingScreenPrefab();
		TriggerBase trigger = new GameObject("ExitTrigger").AddComponent<TriggerBase>();
		GameObject handlerObject = new GameObject("LoadNextLevel");
		handlerObject.SetActive(false);
		LoadScene handler = handlerObject.AddComponent<LoadScene>();
		handler.trigger = trigger;
		handler.sceneName = "Level1";
		handlerObject.SetActive(true);

		trigger.ForceTrigger(new GameObject("Player"));
		LoadingScreen screen = SceneManagerResource<LoadingScreen>.Instance;
		screen.LoadLevel("Level1"); // a second press while loading is ignored
		Assert.True(PlayerLoop.RunUntil(() => loaded.Count == 1, 120));
		Assert.Equal("Empty", loaded[0]);
		Assert.True(PlayerLoop.RunUntil(() => loaded.Count == 2, 300));

		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		Assert.Same(forest, screen.backgroundImage.sprite);
		// No LEVEL<n>_NAME/_NUMBER phrase exists, so the manifest's name shows with the missing-phrase mark.
		Assert.EndsWith("The Forest", screen.titleText.text);
		Assert.EndsWith("Level 1", screen.levelLabelText.text);
		Assert.Contains(screen.tipText.text, new[] { "Rage", "Call Wolves" });
		Assert.True(PlayerLoop.RunUntil(() => screen == null, 300));
		Assert.False(SceneManagerResource<LoadingScreen>.Exists);
		Assert.Equal(new[] { "Empty", "Level1" }, loaded);
	}

	// A load that its caller flags as long (character select, the map) shows the loading-time warning with the content.
	[Fact]
	public void ALoadFlaggedAsLongShowsTheLoadingTimeWarning()
	{
		Manifest();
		AddLoadingScreenPrefab();
		LoadingScreen screen = SceneManagerResource<LoadingScreen>.Instance;
		screen.showLoadingTimeWarning = true;
		screen.LoadLevel("Level1");

		Assert.True(PlayerLoop.RunUntil(() => screen.groupContent.gameObject.activeSelf, 300));
		Assert.True(screen.loadingWarningObject.activeSelf);
	}
}
