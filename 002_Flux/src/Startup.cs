using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

#if !(UNITY_IPHONE || UNITY_ANDROID || UNITY_WSA || UNITY_PS4)
using Steamworks;
#endif

public class Startup : MonoBehaviour
{
	public Image fader;
	public Text statusText;
	public Text buildInfoText;
	public Text startInfoText;
	public float minStartupTime = 5f;
    public Shader[] shaderReferences;
    public bool autoLoadMenu = true;

    Resolution targetResolution;

	IEnumerator Start()
	{
		float startTime = Time.realtimeSinceStartup;
		statusText.gameObject.SetActive( false );
		var buildNumberTextAsset = Resources.Load<TextAsset>( "build_number" );
		if ( buildNumberTextAsset != null )
		{
			buildInfoText.gameObject.SetActive( true );
			buildInfoText.text = "Build number: " + buildNumberTextAsset.text;
		}
		var loadDelay = 1.5f;

		#region fade in
		if (fader != null)
		{
			Color clr = Color.black;
			fader.color = clr;
			float lastTime = Time.realtimeSinceStartup;
			while (clr.a > 0)
			{
				yield return null;
				float dt = Time.realtimeSinceStartup - lastTime;
				lastTime = Time.realtimeSinceStartup;
				clr.a = Mathf.Clamp01(clr.a - dt);
				fader.color = clr;
			}
			fader.gameObject.SetActive(false);
		}
		#endregion

        float startLoadTime = Time.realtimeSinceStartup;

        string assetManifest = string.Empty;

        AssetBundleManager.Instance.logLevel = AssetBundles.AssetBundleManagement.LogMode.Verbose;
        AssetBundleManager.Instance.Initialize(assetManifest);
        Debug.Log("Asset bundle initialized: " + (Time.realtimeSinceStartup - startLoadTime));

        // Begin some preloading
        yield return new WaitForSeconds(0.5f);

        SingletonAssetBundle<LevelManifest>.StartPreloading();
        while (!SingletonAssetBundle<LevelManifest>.IsPreloadingDone())
        {
            yield return null;
        }
        LevelManifest manifest = SingletonAssetBundle<LevelManifest>.GetInstanceFromPreload(false);

		// Instantiate rewired prefab
		GameObject rewiredPrefab = Resources.Load<GameObject>("RewiredInputManager");
		if (rewiredPrefab != null)
		{
			GameObject gameObject = (GameObject)Instantiate(rewiredPrefab);
		}
		else
		{
			Debug.LogError("Failed to create rewired input manager");
		}

        Debug.Log("Starting steam");

        if (!startInfoText.gameObject.activeSelf)
        {
            startInfoText.gameObject.SetActive(true);
        }

        startInfoText.text = "Initializing Steam...";

		// Start up steam to get acheivements
		StartSteam();
        yield return new WaitForSeconds(0.5f);

		if ( SteamManager.Instance == null || !SteamManager.Initialized )
		{
			Debug.Log("Steam not initiliazed properly. We should do something...");
		}

		// Start Init Profiles
		UserProfilesManager.Instance.LoadAll();

		// Set the user profiles status text here
		if ( SteamManager.Initialized )
		{
            if (UserProfilesManager.Instance.GetProfile(0) != null)
            {
				SteamUserProfile steamProfile = UserProfilesManager.Instance.GetProfile(0) as SteamUserProfile;
				steamProfile.SetPrimaryUser();
				if (steamProfile.SteamID.IsValid())
				{
					startInfoText.text = "Logged in as \"" + SteamFriends.GetPersonaName() + "\"";
				}
				steamProfile.Load();
	        }

            List<UserProfile> profiles = UserProfilesManager.Instance.GetAllUsers();
            for (int i = 0; i < profiles.Count; ++i )
            {
                Debug.Log("Profile " + i + " is signed in: " + profiles[i].IsUserSignedIn());
            }

            // Use the correct language text
            SystemLanguage selectedLang = GlobalUtils.SelectLanguage( UserProfilesManager.Instance.GetProfile( 0 ) );
			LanguageUtils.CurrentLanguage = selectedLang;
            Debug.Log("Current language is " + LanguageUtils.CurrentLanguage);

            startLoadTime = Time.realtimeSinceStartup;

			// Get achievement data
			AssetBundleUtils.AssetBundleAsyncOperation achievLoadOp = AssetBundleUtils.LoadAssetAsync<TextAsset>("Data/LOC_achievements", ".txt");
			if (achievLoadOp != null)
			{
				while (!achievLoadOp.IsDone)
				{
					yield return null;
				}

	            TextAsset textAsset = achievLoadOp.GetAsset<TextAsset>();
	            if ( textAsset != null)
	            {
	                Debug.Log("Achievements loaded: " + (Time.realtimeSinceStartup - startLoadTime));
	                startLoadTime = Time.realtimeSinceStartup;

	                AchievementManager.Init( textAsset.text, true );
	                Debug.Log( "Parsed achievements: " + (Time.realtimeSinceStartup - startLoadTime));
	            }
			}

			// Wait for the achievements to be ready
			Debug.Log("Waiting for achievements to load");
			AchievementManager achievementManager = AchievementManager.GetInstance(UserProfilesManager.Instance.GetProfile(0));
			if (achievementManager != null)
			{
				while (!achievementManager.Ready)
				{
					yield return null;
				}
			}

			// Load saved achievements
			if (achievementManager != null)
				achievementManager.Load();
		}

		AssetBundleUtils.AssetBundleAsyncOperation langLoad = AssetBundleUtils.LoadAssetAsync<TextAsset>(LanguageUtils.GetLocalizationResourcePath(LanguageUtils.CurrentLanguage), ".txt");
		if (langLoad != null)
		{
			while (!langLoad.IsDone)
			{
				yield return null;
			}
            LanguageUtils.LoadPhrases(langLoad.GetAsset<TextAsset>().text, true);
		}

		LeaderboardManager.Instance.Initialize();
		// Wait for the leaderboards to be ready
		Debug.Log("Waiting for leaderboards to initialize...");
		while (!LeaderboardManager.Instance.Initialized)
		{
			yield return null;
		}
		Debug.Log("Leaderboards ready");

		// MAGIC
		Physics.defaultSolverIterations = 32;

        // Load user settings
        // Make sure user profile is loaded
        if (UserProfilesManager.Instance.GetProfile(0) == null || UserProfilesManager.Instance.GetProfile(0).IsUserSignedIn() == false)
        {
            UserProfilesManager.Instance.LoadAll();
        }

        UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
        GlobalUtils.LoadSettingsFromProfile(profile);

        bool didStartupVideoSettings = false;

		if ( !didStartupVideoSettings )
		{
			statusText.gameObject.SetActive( true );
			statusText.text = "Initializing";

			// HACK!!!
			tk2dSystem.CurrentPlatform = GlobalVariables.textureQuality == GameOption.High ? "1x" : "2x";
			Debug.Log( "Set texture quality platform to " + tk2dSystem.CurrentPlatform );

			// HACK!!!
			if ( GlobalVariables.textureQuality != GameOption.High )
			{
				Debug.Log( "Quality setting at " + QualitySettings.GetQualityLevel() + " and setting it down" );
				QualitySettings.DecreaseLevel();
			}

			QualitySettings.vSyncCount = profile.GetBool( "Video_VSync_Enabled", false ) ? 1 : 0;

			int targetWidth = profile.GetInt("Video_Res_Width", 1920);
			int targetHeight = profile.GetInt("Video_Res_Height", 1080);
			int refreshRate = profile.GetInt("Video_Res_Refresh", 0);
			bool fullscreen = profile.GetBool("Video_Res_Fullscreen", true);

			Resolution[] resolutions = Screen.resolutions;
			targetResolution = resolutions[0];

			bool didSet = false;

			System.Array.Sort<Resolution>(resolutions, (Resolution r1, Resolution r2) =>
			{
				if (r1.width == r2.width)
				{
					if (r1.height == r2.height)
					{
						return r1.refreshRate - r2.refreshRate;
					}
					else
					{
						return r1.height - r2.height;
					}
				}
				else
				{
					return r1.width - r2.width;
				}

			});

			Debug.Log("Looking for res " + targetWidth + "x" + targetHeight + "@" + refreshRate);

			// Run down the list looking for an exact match
			for (int i = 0; i < resolutions.Length; ++i)
			{
				if (resolutions[i].width == targetWidth && resolutions[i].height == targetHeight)
				{
					// We force a reset when the refresh rate is different
					if (refreshRate == resolutions[i].refreshRate || refreshRate == 0)
					{
						Debug.Log("Found resolution in list");
						targetResolution = resolutions[i];
						didSet = true;
						break;
					}
				}
			}

			// If we didn't find one, run down it one more time, this time finding one with no refresh rate
			if (!didSet)
			{
				for (int i = 0; i < resolutions.Length; ++i)
				{
					if (resolutions[i].width == targetWidth && resolutions[i].height == targetHeight)
					{
						Debug.Log("Found resolution with no refresh rate in list");
						targetResolution = resolutions[i];
						didSet = true;
						break;
					}
				}
			}
			
			// Try to find a resolution that is the same width
			// Find one with a matching width
			if (!didSet)
			{
				for (int i = 0; i < resolutions.Length; ++i)
				{
					if (resolutions[i].width == targetWidth)
					{
						Debug.Log("Found width match resolution in list");
						targetResolution = resolutions[i];
						didSet = true;
					}
				}
			}

			// If we also failed getting a width match, bail and try 1280x720
			if (!didSet)
			{
				targetWidth = 1280;
				targetHeight = 720;
				fullscreen = true;

				for (int i = 0; i < resolutions.Length; ++i)
				{
					if (resolutions[i].width == targetWidth && resolutions[i].height == targetHeight)
					{
						Debug.Log("Found backup resolution in list");
						targetResolution = resolutions[i];
						didSet = true;
						break;
					}
				}
			}

			if (targetResolution.refreshRate == 0)
			{
				Screen.SetResolution(
					targetResolution.width,
					targetResolution.height,
					fullscreen);
			}
			else
			{
				Screen.SetResolution(
					targetResolution.width,
					targetResolution.height,
					fullscreen,
					targetResolution.refreshRate);
			}

			didStartupVideoSettings = true;
		}

		#region warmup shader
        Shader.WarmupAllShaders();
        AnalyticsManager.Init();
		#endregion

        ResourceRequest resourceLoad = Resources.LoadAsync<GameObject>("PromptSpriteData");
        while (resourceLoad != null && !resourceLoad.isDone)
        {
            yield return null;
        }

        // Fake pause on the video to make sure it buffers.
        FullscreenVideoPlayer.GlobalVolumeFactor = 0.0f;
        SceneManagerResource<CutsceneManager>.Instance.CanSkip = false;
        bool videoIsPlaying = SceneManagerResource<CutsceneManager>.Instance.PlayVideo("Level1_Intro", true);
        SceneManagerResource<CutsceneManager>.Instance.ListenerActive = false;

        if (loadDelay > 0)
        {
            yield return new WaitForSeconds(loadDelay);
        }

		#region wait until min start up time passes
		#if !(UNITY_IPHONE || UNITY_ANDROID || UNITY_WSA || UNITY_PS4)
        while ((Time.realtimeSinceStartup - startTime) < minStartupTime)
			yield return null;
		#endif
		#endregion

		statusText.gameObject.SetActive( true );
		statusText.text = "Loading";

		yield return null;

		#region fade out
		if (fader != null)
		{
			fader.gameObject.SetActive(true);
			Color clr = Color.black;
			clr.a = 0f;
			fader.color = clr;
			float lastTime = Time.realtimeSinceStartup;
			while (clr.a < 1)
			{
				yield return null;
				float dt = Time.realtimeSinceStartup - lastTime;
				lastTime = Time.realtimeSinceStartup;
				clr.a = Mathf.Clamp01(clr.a + dt);
				fader.color = clr;
			}
		}
		#endregion

		#region Preload note data
		startLoadTime = Time.realtimeSinceStartup;
		AssetBundleUtils.AssetBundleAsyncOperation noteResourceOp = AssetBundleUtils.LoadAssetAsync<TextAsset>(NoteManager.ResourceName, ".txt");
		if (noteResourceOp != null)
		{
			while (!noteResourceOp.IsDone)
			{
				yield return null;
			}
			TextAsset textAsset = noteResourceOp.GetAsset<TextAsset>();
			if (textAsset != null)
			{
				Debug.Log("Notes loaded: " + (Time.realtimeSinceStartup - startLoadTime));
				startLoadTime = Time.realtimeSinceStartup;
				NoteManager.Init(textAsset.text);
				Debug.Log("Parsed notes: " + (Time.realtimeSinceStartup - startLoadTime));
			}
		}
		#endregion

		#region Credits
		startLoadTime = Time.realtimeSinceStartup;
		AssetBundleUtils.AssetBundleAsyncOperation creditsResourceOp = AssetBundleUtils.LoadAssetAsync<TextAsset>("Data/credits", ".txt");
		if (creditsResourceOp != null)
		{
			while (!creditsResourceOp.IsDone)
			{
				yield return null;
			}
			TextAsset textAsset = creditsResourceOp.GetAsset<TextAsset>();
			if (textAsset != null)
			{
				Debug.Log("Credits loaded: " + (Time.realtimeSinceStartup - startLoadTime));
				startLoadTime = Time.realtimeSinceStartup;
				CreditsManager.Init(textAsset.text);
				Debug.Log("Parsed credits: " + (Time.realtimeSinceStartup - startLoadTime));
			}
		}
		#endregion

		#region Loading Screen Backgrounds
		startLoadTime = Time.realtimeSinceStartup;

		// Load the reference manager prefab - assumed to be a single sprite atlas and a bunch of SpriteReferences.
		AssetBundleUtils.AssetBundleAsyncOperation asyncOp = AssetBundleUtils.LoadAssetAsync<GameObject>("Res/LoadingScreens/LoadingScreensReferenceManager", ".prefab");
		if (asyncOp != null)
		{
			while (!asyncOp.IsDone)
			{
				yield return null;
			}
			GameObject go = asyncOp.GetAsset<GameObject>();
			if (go == null)
			{
				Debug.Log("Loaded GameObject of sprite reference manager");
			}
			else
			{
				SpriteReferenceManager manager = go.GetComponent<SpriteReferenceManager>();
				LoadingScreen.LoadAllBackgroundImages(manager);
			}
		}
		Debug.Log("Loading screen backgrounds loaded: " + (Time.realtimeSinceStartup - startLoadTime));
		#endregion

		// Kick off scene load with scene activation off
		yield return null;

		AsyncOperation sceneLoadOp = null;
		if (autoLoadMenu)
		{
			sceneLoadOp = SceneManager.LoadSceneAsync(GlobalVariables.menuScene);
			sceneLoadOp.allowSceneActivation = false;

						
			// Wait until scene has loaded...
			while (sceneLoadOp.progress < 0.9f)
				yield return null;
		}

		// Wait until there has been .5 seconds of work time since our timer started
		startLoadTime = Time.realtimeSinceStartup;
		while ((Time.realtimeSinceStartup - startLoadTime < 0.5f))
			yield return null;

		#region Logo intro video
		float videoStartTime = Time.realtimeSinceStartup;
		FullscreenVideoPlayer.GlobalVolumeFactor = 0.0f;
		SceneManagerResource<CutsceneManager>.Instance.CanSkip = false;
		SceneManagerResource<CutsceneManager>.Instance.parentCanvas.sortingOrder = 5;
		SceneManagerResource<CutsceneManager>.Instance.PlayVideo("Logo_Intros", true);
		SceneManagerResource<CutsceneManager>.Instance.ListenerActive = false;

		float rt = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - videoStartTime < 3f)
		{
			float dt = Time.realtimeSinceStartup - rt;
			FullscreenVideoPlayer.GlobalVolumeFactor = Mathf.Min(FullscreenVideoPlayer.GlobalVolumeFactor + dt * 0.5f, 0.5f) * GlobalVariables.sfxVolume;
			if (SceneManagerResource<CutsceneManager>.Instance.CurrentPlayer != null)
				SceneManagerResource<CutsceneManager>.Instance.CurrentPlayer.UpdateVolume();
			rt = Time.realtimeSinceStartup;
			yield return null;
		}

		while (SceneManagerResource<CutsceneManager>.Instance.IsPlaying)
		{
			yield return null;

			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
			{
				SceneManagerResource<CutsceneManager>.Instance.StopAll();
				break;
			}
		}
		#endregion

		// Allow the scene to be displayed.
		if (sceneLoadOp != null)
			sceneLoadOp.allowSceneActivation = true;
	}

	void DelayedResChange()
	{
		if (targetResolution.refreshRate == 0)
		{
			Screen.SetResolution	(
									targetResolution.width,
									targetResolution.height,
									false);
		}
		else
		{
			Screen.SetResolution(
									targetResolution.width,
									targetResolution.height,
									false,
									targetResolution.refreshRate);
		}
	}

	void StartSteam()
	{
		SteamManager steamManager = SteamManager.Instance;
	}
}
