/*
 * Runs a layered 2D camera rig made of three scene cameras (the background environment, the
 * oblique battlefield and the foreground), plus offscreen cameras created in play mode that draw
 * lighting, shadow, shadow-mask and distortion layers into render textures. Awake clones and
 * configures the offscreen cameras, sizes their textures from the screen size and detail settings,
 * and hooks the render callbacks. Update then keeps those textures sized after window changes,
 * switches cameras on or off from the lighting, shadow and distortion flags, applies zoom, places
 * the oblique camera, tightens scroll limits and drives lightning flashes. Camera depths set the
 * render order, so each offscreen layer is filled before the scene camera whose callback binds it
 * as a shader global, and each callback overwrites shared globals such as _AmbientColor and
 * _LightTex for its own pass. Outside play mode the offscreen cameras and textures are torn down
 * and flat default shader globals are set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

[ExecuteInEditMode()]
public class CameraSystem : MonoBehaviour
{

	/// <summary>
	/// Singleton backing field. Every Awake overwrites it, so Instance returns whichever
	/// CameraSystem woke last.
	/// </summary>
	static CameraSystem inst = null;
	public static CameraSystem Instance
	{
		get
		{
			return inst;
		}
	}
	/// <summary>
	/// Unity draws cameras in ascending depth order, and these values fix the order within a frame.
	/// All offscreen layers at depth 0 render first, then the environment at 1, battlefield
	/// distortion at 2, the battlefield at 3 and the foreground at 5. Because of this order, each
	/// scene camera finds its lighting, shadow and distortion textures already filled when its
	/// pre-render callback binds them.
	/// </summary>
	public const float LightingBackgroundCameraDepth = 0.0f;
	public const float LightingForegroundCameraDepth = 0.0f;
	public const float DistortionBackgroundCameraDepth = 0.0f;
	public const float DistortionBattlefieldCameraDepth = 2.0f;
	public const float DistortionForegroundCameraDepth = 4.0f;
	public const float ShadowMaskCameraDepth = 0.0f;
	public const float ShadowCameraDepth = 0.0f;
	public const float SceneBackgroundCameraDepth = 1.0f;
	public const float SceneBattlefieldCameraDepth = 3.0f;
	public const float SceneForegroundCameraDepth = 5.0f;

	// the cameras that will render everything
	public tk2dCamera environmentCamera;
	/// <summary>
	/// AdjustCameraPosition moves this camera every frame to a vertical offset from the environment
	/// camera, derived from obliqueCameraAngle, and sets its obliqueYAngle to that angle.
	/// </summary>
	public tk2dCamera obliqueCamera; // skew
    public tk2dCamera foregroundCamera;

    // additional cameras for special effects
	public Camera environmentExtraCamera;
    public Camera foregroundExtraCamera;
	public Camera obliqueExtraCamera;

    /// <summary>
    /// The image and the texture camera are shown only while sceneRTT exists. When sceneRTT is
    /// null, the image is hidden, the texture camera is disabled, and the scene cameras get a null
    /// targetTexture, which makes them draw straight to the screen.
    /// </summary>
    public RawImage sceneImage;
    public Camera sceneTextureCamera;

    // angle of the oblique camera
    public float obliqueCameraAngle;

    // game object we want the oblique angle camera to point towards
    public Transform obliqueFocalPoint;

    public Transform shakeTarget; // anything that will use camera shake
    /// <summary>
    /// Update scales this by 1 / finalZoom, so its children keep a constant size on screen as the
    /// zoom changes.
    /// </summary>
    public Transform rageParent;
    public MeshRenderer rageDistortionQuad;
    public tkSpriteGroup rageTendrilGroup;

    /// <summary>
    /// These are the scroll limits given to every LockedCameraFollow in Awake and again on
    /// unlocking. SetCameraLocking also clamps locked ranges into them.
    /// </summary>
    public float defaultMinX;
    public float defaultMaxX = 100f;
    /// <summary>
    /// Added to the computed oblique Y distance when AdjustCameraPosition places the battlefield
    /// camera.
    /// </summary>
    public float obliqueYOffset;


	// effects that need to be updated
    public MonoBehaviour bloomEffect;
    public MonoBehaviour blurEffect;
    /// <summary>
    /// Medium anti-aliasing selects aa1Effect, High selects aa2Effect, and Off disables both. Awake
    /// and Update enforce this rule.
    /// </summary>
    public MonoBehaviour aa1Effect;
    public MonoBehaviour aa2Effect;
    /// <summary>
    /// In play mode these are enabled from GlobalVariables.distortionEnabled. Outside play mode
    /// Update forces them off.
    /// </summary>
    public MonoBehaviour[] distortionEffects;

    /// <summary>
    /// CurrentLUT, BlendLUT and SetLUT read and write the lookup table on this effect.
    /// </summary>
    public AmplifyColorEffect colorEffect;
    public AmplifyColorEffect rageColorEffect;
    /// <summary>
    /// Activated while a flash runs, with its alpha following the flash amount, and deactivated on
    /// the frame the flash ends.
    /// </summary>
    public tk2dSprite whiteFlashSprite;
    /// <summary>
    /// Flash picks a definition from this array, either by id or at random.
    /// </summary>
    public LightningDefinition[] flashes;

    /// <summary>
    /// These values are pushed as _LightDepth, _LightStart and _LightEnd just before the
    /// environment camera renders. OnDrawGizmosSelected draws them along the z axis.
    /// </summary>
    [Serializable]
    public class LightDepthSettings
    {
        public float lightDepth;
        public float startDepth;
        public float endDepth = 10f;
    }

    public LightDepthSettings backgroundLightSettings;

	// to do things with all cameras
	private LockedCameraFollow[] cameraFollows;
	/// <summary>
	/// SyncAnimatedObject moves this transform to the first follow's FollowPos.
	/// </summary>
	public Transform animatedObject;
	/// <summary>
	/// When set, Update tightens the follow limits toward the animated camera x each frame. minX
	/// can only rise and maxX can only fall.
	/// </summary>
	public bool updateMinXEveryFrame;
	public bool updateMaxXEveryFrame;
	/// <summary>
	/// Holds every tk2dCamera under this object, gathered once in Awake. Zoom is applied to each
	/// one.
	/// </summary>
	tk2dCamera[] childCameras;
	/// <summary>
	/// Set by SetCameraLocking and tightened by the per-frame tracking in Update. Unlocking does
	/// not reset it.
	/// </summary>
	float currentMinX;

	/// <summary>
	/// A flash runs while flashTime &lt; flashDuration. Both start at 0, so nothing plays until
	/// Flash sets a duration.
	/// </summary>
	float flashTime = 0f;
	float flashDuration = 0f;
	LightningDefinition flash;

	// render textures
	public RenderTexture lightingBackgroundRTT; // lighting info for the actual background + foreground, no shadow masking
	public RenderTexture lightingForegroundRTT; // lighting info for the battlefield, no shadow masking
	/// <summary>
	/// Rendered by the shadow camera from the battlefield view at half or full resolution,
	/// depending on environment detail. The mask texture below is always full resolution.
	/// </summary>
	public RenderTexture shadowRTT;
	public RenderTexture shadowMaskRTT;
    /// <summary>
    /// Allocated in Awake only when distortion is enabled. RGB565 has no alpha channel.
    /// </summary>
    public RenderTexture distortionBackgroundRTT;
    public RenderTexture distortionBattlefieldRTT;

    public RenderTexture sceneRTT;

    // small black square
    Texture2D blackSquareTex;

	/// <summary>
	/// The shader is looked up on the first background post-render. The material is then created
	/// once and reused.
	/// </summary>
	Shader shadowsShader;
	Material shadowsMaterial;

	/// <summary>
	/// Holds the screen size seen at the last check. A mismatch in Update starts the texture
	/// rebuild countdown.
	/// </summary>
	int lastScreenWidth = 0;
	int lastScreenHeight = 0;
	int rttUpdateNum = 0;
	/// <summary>
	/// Seconds of real time left before the render textures are rebuilt. A value of 0 means no
	/// rebuild is pending.
	/// </summary>
	float remakeRTTs = 0f;
	/// <summary>
	/// Records realtimeSinceStartup at the previous countdown step, so the countdown ignores
	/// Time.timeScale.
	/// </summary>
	float lastRealTime = 0f;

	// world zoom
	public float zoom = 1f;

    /// <summary>
    /// An additive, temporary zoom driven by PunchZoom. It is summed with zoom and clamped in
    /// Update and ForceUpdateZoom, but the bounds queries ignore it.
    /// </summary>
    [HideInInspector]
    public float extraZoom = 0.0f;

	/// <summary>
	/// Holds finalZoom from the previous Update.
	/// </summary>
	float lastZoom;
    float renderingUpdateTime = 0f;

    float currentMaxX = 100f;

    /// <summary>
    /// Turns on the input-driven movement block in Update.
    /// </summary>
    bool directControl = false;
    public float directControlMoveSpeed = 1f;

	// to do things optionally
	Camera environmentCameraBase;
	Camera obliqueCameraBase;
	Camera foregroundCameraBase;
	/// <summary>
	/// These offscreen cameras are created only in play mode, in Awake. They stay null in edit
	/// mode, which is why Update guards them with null checks in both modes.
	/// </summary>
	Camera lightingBackgroundCamera;
	Camera lightingForegroundCamera;
	Camera distortionBackgroundCamera;
	Camera distortionBattlefieldCamera;
	Camera shadowMaskCamera;
	Camera shadowCamera;

	/// <summary>
	/// Holds the environment camera's transform. Shadow compositing compares its position against
	/// the previous frame's.
	/// </summary>
	Transform cameraTransform;

    // ambience
    public Color backgroundAmbient = new Color(0.5f, 0.5f, 0.5f, 1f);
    /// <summary>
    /// Bound as _AmbientColor by the background, battlefield and foreground pre-render callbacks.
    /// SetGlobalAmbient overwrites these three.
    /// </summary>
    public Color battlefieldAmbient = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color foregroundAmbient = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color effectAmbient = Color.white;

    /// <summary>
    /// A scratch vector reused by the bounds queries. Because Vector2 is a struct, callers receive
    /// a copy.
    /// </summary>
    Vector2 cameraBounds = Vector2.zero;

    float currentSmoothedFrameTime = 0.03f; // guess a frame time to start off with, we'll smooth this out anyway
    /// <summary>
    /// Runtime switches read by every play-mode Update. They are changed through the
    /// LightingEnabled, ShadowsEnabled and BackgroundDistortionEnabled properties.
    /// </summary>
    bool shadowsEnabled = true;
    bool lightingEnabled = true;
    bool backgroundDistortionEnabled = true;

	/// <summary>
	/// ExecuteInEditMode makes this run in the editor too. For that reason, the offscreen cameras,
	/// render textures and render callbacks are built only when Application.isPlaying. Depths,
	/// event masks, follow limits and effect flags are set in both modes.
	/// </summary>
	void Awake()
	{
		inst = this;

		// Each scene camera gets its depth constant so the three draw in the order background,
		// battlefield, foreground.
		environmentCameraBase = environmentCamera.GetComponent<Camera>();
		environmentCameraBase.depth = SceneBackgroundCameraDepth;
		obliqueCameraBase = obliqueCamera.GetComponent<Camera>();
		obliqueCameraBase.depth = SceneBattlefieldCameraDepth;
        foregroundCameraBase = foregroundCamera.GetComponent<Camera>();
        foregroundCameraBase.depth = SceneForegroundCameraDepth;
		cameraTransform = environmentCamera.transform;

		environmentCamera.enabled = obliqueCamera.enabled = foregroundCamera.enabled = true;

		// set up the effects
		if(Application.isPlaying)
		{
			// mask shadows
			GameObject newObj = GameObject.Instantiate(environmentExtraCamera.gameObject) as GameObject;
			newObj.name = "ShadowMaskCamera";
			shadowMaskCamera = newObj.GetComponent<Camera>();
			shadowMaskCamera.transform.parent = environmentExtraCamera.transform.parent;

			shadowMaskCamera.CopyFrom(environmentCameraBase);
			shadowMaskCamera.clearFlags = CameraClearFlags.SolidColor;
			// Clearing to transparent black makes every pixel not covered by the ShadowMask layer
			// read as zero in the mask.
			shadowMaskCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
			shadowMaskCamera.cullingMask = 1 << LayerMask.NameToLayer("ShadowMask");
			shadowMaskCamera.depth = ShadowMaskCameraDepth;
			shadowMaskCamera.eventMask = 0;
			shadowMaskCamera.enabled = true;

			newObj = GameObject.Instantiate(obliqueExtraCamera.gameObject) as GameObject;
			// The shadow camera follows the battlefield camera. It is cleared to white with zero
			// alpha, the same value ShadowsEnabled writes into shadowRTT when shadows are turned
			// off.
			newObj.name = "ShadowCamera";
			shadowCamera = newObj.GetComponent<Camera>();
			shadowCamera.transform.parent = obliqueExtraCamera.transform.parent;

			shadowCamera.CopyFrom(obliqueCameraBase);
			shadowCamera.clearFlags = CameraClearFlags.SolidColor;
			shadowCamera.backgroundColor = new Color(1f, 1f, 1f, 0f);
			shadowCamera.cullingMask = 1 << LayerMask.NameToLayer("Shadow");
			shadowCamera.depth = ShadowCameraDepth;
			shadowCamera.eventMask = 0;
			shadowCamera.enabled = true;

			// lighting
			newObj = GameObject.Instantiate(environmentExtraCamera.gameObject) as GameObject;
			newObj.name = "LightingBackgroundCamera";
			lightingBackgroundCamera = newObj.GetComponent<Camera>();
			lightingBackgroundCamera.transform.parent = environmentExtraCamera.transform.parent;

			lightingBackgroundCamera.CopyFrom(environmentCameraBase); // keep the 3D positions and orientations
			lightingBackgroundCamera.clearFlags = CameraClearFlags.SolidColor;
			lightingBackgroundCamera.backgroundColor = Color.black;
			lightingBackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer("LightingBackground");
			lightingBackgroundCamera.depth = LightingBackgroundCameraDepth;
			lightingBackgroundCamera.eventMask = 0;
			lightingBackgroundCamera.enabled = true;

			// The foreground lighting camera follows the foreground camera rather than the oblique
			// one.
			newObj = GameObject.Instantiate(foregroundExtraCamera.gameObject) as GameObject;
			newObj.name = "LightingForegroundCamera";
			lightingForegroundCamera = newObj.GetComponent<Camera>();
			lightingForegroundCamera.transform.parent = foregroundExtraCamera.transform.parent;

			lightingForegroundCamera.CopyFrom(foregroundCameraBase); // don't need oblique for characters
			lightingForegroundCamera.clearFlags = CameraClearFlags.SolidColor;
			lightingForegroundCamera.backgroundColor = Color.black;
			lightingForegroundCamera.cullingMask = 1 << LayerMask.NameToLayer("LightingForeground");
			lightingForegroundCamera.depth = LightingForegroundCameraDepth;
			lightingForegroundCamera.eventMask = 0;
			lightingForegroundCamera.enabled = true;

			// The distortion cameras clear to transparent black, the same value
			// BackgroundDistortionEnabled writes when switched off. The background one follows the
			// environment camera and the battlefield one follows the oblique camera.
			newObj = GameObject.Instantiate(environmentExtraCamera.gameObject) as GameObject;
			newObj.name = "DistortionBackgroundCamera";
			distortionBackgroundCamera = newObj.GetComponent<Camera>();
			distortionBackgroundCamera.transform.parent = environmentExtraCamera.transform.parent;

			distortionBackgroundCamera.CopyFrom(environmentCameraBase);
			distortionBackgroundCamera.clearFlags = CameraClearFlags.SolidColor;
			distortionBackgroundCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
			distortionBackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer("DistortionBackground");
			distortionBackgroundCamera.depth = DistortionBackgroundCameraDepth;
			distortionBackgroundCamera.eventMask = 0;
			distortionBackgroundCamera.enabled = true;

			newObj = GameObject.Instantiate(obliqueExtraCamera.gameObject) as GameObject;
			newObj.name = "DistortionBattlefieldCamera";
			distortionBattlefieldCamera = newObj.GetComponent<Camera>();
			distortionBattlefieldCamera.transform.parent = obliqueExtraCamera.transform.parent;

			distortionBattlefieldCamera.CopyFrom(obliqueCameraBase);
			distortionBattlefieldCamera.clearFlags = CameraClearFlags.SolidColor;
			distortionBattlefieldCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
			distortionBattlefieldCamera.cullingMask = 1 << LayerMask.NameToLayer("DistortionBattlefield");
			distortionBattlefieldCamera.depth = DistortionBattlefieldCameraDepth;
			distortionBattlefieldCamera.eventMask = 0;
			distortionBattlefieldCamera.enabled = true;
		}

		// disable that kind of rendering for the original cameras
		environmentCameraBase.eventMask = obliqueCameraBase.eventMask = foregroundCameraBase.eventMask = 0;

		// GetComponentsInChildren with no argument includes this object's own components and
		// active children only. Both arrays are fixed here and never refreshed.
		cameraFollows = GetComponentsInChildren<LockedCameraFollow>();
		childCameras = GetComponentsInChildren<tk2dCamera>();

		// Every follow starts with the default scroll limits.
		for(int i = 0; i < cameraFollows.Length; i++)
		{
			cameraFollows[i].minX = defaultMinX;
			cameraFollows[i].maxX = defaultMaxX;
		}

		if(bloomEffect == null)
		{
            bloomEffect = foregroundCamera.GetComponent<Bloom>();
		}

		if(bloomEffect != null)
		{
			bloomEffect.enabled = GlobalVariables.bloomEnabled;
		}

		if(blurEffect != null)
		{
			blurEffect.enabled = false;
		}

		if(aa1Effect != null)
		{
			aa1Effect.enabled = false;
		}

		if(aa2Effect != null)
		{
			aa2Effect.enabled = false;
		}

		// Both AA effects were switched off above, so at most the one matching the option is
		// turned back on here. Off, or any other value, leaves both off.
		if(GlobalVariables.antiAliasing == GameOption.Medium && aa1Effect != null)
		{
			aa1Effect.enabled = true;
		}
		else if(GlobalVariables.antiAliasing == GameOption.High && aa2Effect != null)
		{
			aa2Effect.enabled = true;
		}

		for(int i = 0; i < distortionEffects.Length; i++)
		{
			distortionEffects[i].enabled = GlobalVariables.distortionEnabled;
		}

		// A neutral black texture, bound as _LightTex or _DistortionTex wherever a pass has no
		// lighting or distortion of its own.
		blackSquareTex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		blackSquareTex.SetPixels(new Color[] {Color.black, Color.black, Color.black, Color.black}); // 2x2 because PS4 doesn't like really really tiny textures or something
		blackSquareTex.Apply();

		if(Application.isPlaying)
		{
			// Example: at 1920x1080 with environment detail Off, the lighting textures are
			// 480x270; with any other setting they are 960x540. Integer division truncates, so a
			// width of 1366 gives 341 at divisor 4.
			int divisor = 4;

            if (GlobalVariables.environmentDetail != GameOption.Off)
			{
				divisor = 2;
			}

			// lighting
			lightingBackgroundRTT = new RenderTexture(Screen.width / divisor, Screen.height / divisor, 0, RenderTextureFormat.ARGBHalf);
			lightingBackgroundRTT.autoGenerateMips = false;
			lightingBackgroundRTT.antiAliasing = 1;

			lightingForegroundRTT = new RenderTexture(Screen.width / divisor, Screen.height / divisor, 0, RenderTextureFormat.ARGBHalf);
			lightingForegroundRTT.autoGenerateMips = false;
			lightingForegroundRTT.antiAliasing = 1;

			// shadows don't look awesome at low sizes, so low detail PS3 and PS4 can use maybe a little better sizing here than normal lighting
	        divisor = 2;

			// Shadow and distortion textures use half size when detail is Off and full size
			// otherwise. At 1920x1080 that is 960x540 or 1920x1080.
			if (GlobalVariables.environmentDetail != GameOption.Off)
			{
		        divisor = 1;
			}

	        // The shadow and mask textures have a 16-bit depth buffer, while the lighting textures
	        // have none.
	        shadowRTT = new RenderTexture(Screen.width / divisor, Screen.height / divisor, 16, RenderTextureFormat.ARGBHalf);
			shadowRTT.autoGenerateMips = false;
			shadowRTT.antiAliasing = 1;

			// The mask is always full screen resolution, whatever the detail setting.
			shadowMaskRTT = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGBHalf);
			shadowMaskRTT.autoGenerateMips = false;
			shadowMaskRTT.antiAliasing = 1;

			// distortion effects
            if(GlobalVariables.distortionEnabled)
            {
                // Distortion reuses the shadow divisor. When distortion is off, these fields stay
                // null and the distortion cameras get a null target.
                distortionBackgroundRTT = new RenderTexture(Screen.width / divisor, Screen.height / divisor, 0, RenderTextureFormat.RGB565);
                distortionBackgroundRTT.autoGenerateMips = false;
                distortionBackgroundRTT.antiAliasing = 1;

                distortionBattlefieldRTT = new RenderTexture(Screen.width / divisor, Screen.height / divisor, 0, RenderTextureFormat.RGB565);
                distortionBattlefieldRTT.autoGenerateMips = false;
                distortionBattlefieldRTT.antiAliasing = 1;
            }

            // sceneRTT must be decided before the scene cameras' targets are assigned below.
            InitSceneRenderTexture();

			// callbacks
			environmentCamera.GetComponent<PreRenderEvent>().PreRender = OnBackgroundPreRender;
			environmentCamera.GetComponent<PostRenderEvent>().PostRender = OnBackgroundPostRender;

			obliqueCamera.GetComponent<PreRenderEvent>().PreRender = OnObliquePreRender;
            foregroundCamera.GetComponent<PreRenderEvent>().PreRender = OnForegroundPreRender;

			// assign the textures
			shadowMaskCamera.targetTexture = shadowMaskRTT;
			shadowCamera.targetTexture = shadowRTT;

			lightingBackgroundCamera.targetTexture = lightingBackgroundRTT;
			lightingForegroundCamera.targetTexture = lightingForegroundRTT;

            distortionBackgroundCamera.targetTexture = distortionBackgroundRTT;
            distortionBattlefieldCamera.targetTexture = distortionBattlefieldRTT;

            // The scene cameras render into sceneRTT, or to the screen when it is null.
            environmentCameraBase.targetTexture = sceneRTT;
            obliqueCameraBase.targetTexture = sceneRTT;
            foregroundCameraBase.targetTexture = sceneRTT;

            if(sceneRTT == null)
            {
                sceneImage.gameObject.SetActive(false);
                sceneTextureCamera.enabled = false;
            }
            else
            {
                sceneImage.gameObject.SetActive(true);
                sceneImage.texture = sceneRTT;
                sceneTextureCamera.enabled = true;
                sceneTextureCamera.gameObject.SetActive(true);
            }

			// Recording the size now stops the first Update from starting a rebuild.
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
		}
	}

	void Start()
	{
	}

	/// <summary>
	/// Destroys the offscreen camera objects and releases every render texture's GPU memory. The
	/// fields themselves keep their references.
	/// </summary>
	void OnDestroy()
	{
		if(shadowMaskCamera != null)
		{
			Destroy(shadowMaskCamera.gameObject);
		}

		if(shadowCamera != null)
		{
			Destroy(shadowCamera.gameObject);
		}

		if(lightingBackgroundCamera != null)
		{
			Destroy(lightingBackgroundCamera.gameObject);
		}

		if(lightingForegroundCamera != null)
		{
			Destroy(lightingForegroundCamera.gameObject);
		}

        if (distortionBackgroundCamera != null)
        {
            Destroy(distortionBackgroundCamera.gameObject);
        }

        if (distortionBattlefieldCamera != null)
        {
            Destroy(distortionBattlefieldCamera.gameObject);
        }

		// release RTTs or else the memory never goes away forever
		if(lightingBackgroundRTT != null)
		{
			lightingBackgroundRTT.Release();
		}

		if(lightingForegroundRTT != null)
		{
			lightingForegroundRTT.Release();
		}

		if(shadowRTT != null)
		{
			shadowRTT.Release();
		}

		if(shadowMaskRTT != null)
		{
			shadowMaskRTT.Release();
		}

        if(distortionBackgroundRTT != null)
        {
            distortionBackgroundRTT.Release();
        }

        if(distortionBattlefieldRTT != null)
        {
            distortionBattlefieldRTT.Release();
        }

        if(sceneRTT != null)
        {
            sceneRTT.Release();
        }
    }
	
	/// <summary>
	/// Runs every frame in both modes. The play branch maintains textures and camera switches, and
	/// the edit branch tears them down. Zoom, optional direct control, oblique placement, limit
	/// tracking, flashes and effect syncing then run in both modes.
	/// </summary>
	void Update()
	{
		if(Application.isPlaying)
		{
			// Each size change restarts the 0.5 s countdown. For example, size changes at 1.0 s,
			// 1.2 s and 1.3 s lead to one rebuild at about 1.8 s.
			if(Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
			{
				// towards the end of a window resize event, the redraw is annoying, so we're gonna fix that, sorry!
				// remake render textures on a 0.5s delay
				remakeRTTs = 0.5f;
				lastRealTime = Time.realtimeSinceStartup;
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
			}

			if(remakeRTTs > 0f)
			{
				// handle all RTT deletion and creation because fucking window resizes
				float delta = Time.realtimeSinceStartup - lastRealTime;
				lastRealTime = Time.realtimeSinceStartup;
				remakeRTTs -= delta;

				if(remakeRTTs <= 0f)
				{
					Debug.Log("Trying to make new camera render textures...");

					remakeRTTs = 0f;
					int width = Screen.width;
					int height = Screen.height;

					// need to destroy the old ones and make the new ones
					int divisor = 4;

					if (GlobalVariables.environmentDetail != GameOption.Off)
					{
						divisor = 2;
					}

					// Each texture is rebuilt only if its computed size differs. If the window
					// returns to its old size before the countdown ends, nothing is reallocated.
					// The old texture is released before it is replaced.
					if(width / divisor != lightingBackgroundRTT.width || height / divisor != lightingBackgroundRTT.height)
					{
						lightingBackgroundRTT.Release();
						lightingBackgroundRTT = new RenderTexture(width / divisor, height / divisor, 0, RenderTextureFormat.ARGBHalf);
						lightingBackgroundRTT.autoGenerateMips = false;
						lightingBackgroundRTT.antiAliasing = 1;
					}

					if(width / divisor != lightingForegroundRTT.width || height / divisor != lightingForegroundRTT.height)
					{
						lightingForegroundRTT.Release();
						lightingForegroundRTT = new RenderTexture(width / divisor, height / divisor, 0, RenderTextureFormat.ARGBHalf);
						lightingForegroundRTT.autoGenerateMips = false;
						lightingForegroundRTT.antiAliasing = 1;
					}

					divisor = 2;

					if (GlobalVariables.environmentDetail != GameOption.Off)
					{
				        divisor = 1;
					}

					if(width / divisor != shadowRTT.width || height / divisor != shadowRTT.height)
					{
						shadowRTT.Release();
						shadowRTT = new RenderTexture(width / divisor, height / divisor, 16, RenderTextureFormat.ARGBHalf);
						shadowRTT.autoGenerateMips = false;
						shadowRTT.antiAliasing = 1;
					}

					// The mask is compared at full resolution, with no divisor.
					if(width != shadowMaskRTT.width || height != shadowMaskRTT.height)
					{
						shadowMaskRTT.Release();
						shadowMaskRTT = new RenderTexture(width, height, 16, RenderTextureFormat.ARGBHalf);
						shadowMaskRTT.autoGenerateMips = false;
						shadowMaskRTT.antiAliasing = 1;
					}

					if(GlobalVariables.distortionEnabled)
					{
						if(width / divisor != distortionBackgroundRTT.width || height / divisor != distortionBackgroundRTT.height)
						{
							distortionBackgroundRTT.Release();
							distortionBackgroundRTT = new RenderTexture(width / divisor, height / divisor, 0, RenderTextureFormat.RGB565);
							distortionBackgroundRTT.autoGenerateMips = false;
							distortionBackgroundRTT.antiAliasing = 1;
						}

						if(width / divisor != distortionBattlefieldRTT.width || height / divisor != distortionBattlefieldRTT.height)
						{
							distortionBattlefieldRTT.Release();
							distortionBattlefieldRTT = new RenderTexture(width / divisor, height / divisor, 0, RenderTextureFormat.RGB565);
							distortionBattlefieldRTT.autoGenerateMips = false;
							distortionBattlefieldRTT.antiAliasing = 1;
						}
					}

                    // The scene texture is rebuilt when it is missing or the wrong size.
                    // InitSceneRenderTexture may leave it null, and the code below handles that.
                    if (sceneRTT == null || (width != sceneRTT.width || height != sceneRTT.height))
                    {
                        InitSceneRenderTexture();
                    }

					// A rebuilt texture is a new object, so every camera is retargeted.
					// Reassigning an unchanged texture has no effect.
					shadowMaskCamera.targetTexture = shadowMaskRTT;
					shadowCamera.targetTexture = shadowRTT;

					lightingBackgroundCamera.targetTexture = lightingBackgroundRTT;
					lightingForegroundCamera.targetTexture = lightingForegroundRTT;

					distortionBackgroundCamera.targetTexture = distortionBackgroundRTT;
					distortionBattlefieldCamera.targetTexture = distortionBattlefieldRTT;

                    environmentCameraBase.targetTexture = sceneRTT;
                    obliqueCameraBase.targetTexture = sceneRTT;
                    foregroundCameraBase.targetTexture = sceneRTT;

                    if (sceneRTT == null)
                    {
                        sceneImage.gameObject.SetActive(false);
                        sceneTextureCamera.enabled = false;
                    }
                    else
                    {
                        sceneImage.gameObject.SetActive(true);
                        sceneImage.texture = sceneRTT;
                        sceneTextureCamera.enabled = true;
                    }
                }
			}

			// Cameras are switched only once all six offscreen cameras exist, which means play
			// mode after Awake. Each frame starts from enabled and then disables per flag, so
			// setting a property back to true re-enables its cameras on the next Update.
			// Background distortion needs both the global distortion option and
			// backgroundDistortionEnabled.
			if(lightingBackgroundCamera != null && lightingForegroundCamera != null && distortionBackgroundCamera != null && distortionBattlefieldCamera != null && shadowCamera != null && shadowMaskCamera != null)
			{
				lightingBackgroundCamera.enabled = true;
				lightingForegroundCamera.enabled = true;

				if(GlobalVariables.distortionEnabled)
				{
					distortionBackgroundCamera.enabled = true;
					distortionBattlefieldCamera.enabled = true;
				}
				else
				{
					distortionBackgroundCamera.enabled = false;
					distortionBattlefieldCamera.enabled = false;
				}

				rttUpdateNum++;

				if(rttUpdateNum > 2)
				{
					rttUpdateNum = 0;
				}

				shadowCamera.enabled = true;
				shadowMaskCamera.enabled = true;

				if(!shadowsEnabled)
				{
					shadowCamera.enabled = false;
					shadowMaskCamera.enabled = false;
				}

				if (!lightingEnabled)
				{
					lightingBackgroundCamera.enabled = false;
					lightingForegroundCamera.enabled = false;
				}

				if(!backgroundDistortionEnabled)
				{
					distortionBackgroundCamera.enabled = false;
				}
			}
		}
		else if(!Application.isPlaying)
		{
			// Outside play mode, distortion effects are switched off, and any offscreen cameras
			// left from play mode are destroyed with DestroyImmediate, since Destroy is not
			// allowed in edit mode. Their textures are released and their fields nulled.
			for(int i = 0; i < distortionEffects.Length; i++)
			{
				distortionEffects[i].enabled = false;
			}

			if(shadowMaskCamera != null)
			{
                DestroyImmediate(shadowMaskCamera.gameObject);
				shadowMaskCamera = null;
			}

			if(shadowCamera != null)
			{
				DestroyImmediate(shadowCamera.gameObject);
				shadowCamera = null;
			}

			if(lightingBackgroundCamera != null)
			{
				DestroyImmediate(lightingBackgroundCamera.gameObject);
				lightingBackgroundCamera = null;
			}

			if(lightingForegroundCamera != null)
			{
				DestroyImmediate(lightingForegroundCamera.gameObject);
				lightingForegroundCamera = null;
			}

			if(distortionBackgroundCamera != null)
			{
				DestroyImmediate(distortionBackgroundCamera.gameObject);
				distortionBackgroundCamera = null;
			}

			if(distortionBattlefieldCamera != null)
			{
				DestroyImmediate(distortionBattlefieldCamera.gameObject);
				distortionBattlefieldCamera = null;
			}

			// release RTTs or else the memory never goes away forever
			if(lightingBackgroundRTT != null)
			{
				lightingBackgroundRTT.Release();
				lightingBackgroundRTT = null;
			}

			if(lightingForegroundRTT != null)
			{
				lightingForegroundRTT.Release();
				lightingForegroundRTT = null;
			}

			if(shadowRTT != null)
			{
				shadowRTT.Release();
				shadowRTT = null;
			}

			if(shadowMaskRTT != null)
			{
				shadowMaskRTT.Release();
				shadowMaskRTT = null;
			}

			if(distortionBackgroundRTT != null)
			{
				distortionBackgroundRTT.Release();
				distortionBackgroundRTT = null;
			}

			if(distortionBattlefieldRTT != null)
			{
				distortionBattlefieldRTT.Release();
				distortionBattlefieldRTT = null;
			}

            if(sceneRTT != null)
            {
                sceneRTT.Release();
                sceneRTT = null;
            }
        }

		if(!Application.isPlaying) // relevant while not playing
		{
			// In edit mode, shaders get a neutral grey ambient and the black light texture. The
			// light range is 0..10, matching the LightDepthSettings defaults.
			Shader.SetGlobalColor("_AmbientColor", new Color(0.5f, 0.5f, 0.5f, 1f));
			Shader.SetGlobalTexture("_LightTex", blackSquareTex);
			Shader.SetGlobalFloat("_LightDepth", 0f);
			Shader.SetGlobalFloat("_LightStart", 0f);
			Shader.SetGlobalFloat("_LightEnd", 10f);
		}

		if(Application.isPlaying)
		{
			// The mask is rebound every play frame, so shaders see the new texture after a
			// rebuild.
			Shader.SetGlobalTexture("_ScreenMaskTex", shadowMaskRTT);
		}

		// Example: zoom 1 with extraZoom 0.1 gives 1.1, while zoom 0 with extraZoom -0.5 clamps to
		// 0.01. The lower bound also keeps the 1 / finalZoom below finite.
		float finalZoom = Mathf.Clamp(zoom + extraZoom, 0.01f, 10f);

		if(childCameras != null)
		{
			for(int i = 0; i < childCameras.Length; i++)
			{
				childCameras[i].ZoomFactor = finalZoom;
			}
		}

		bool cameraMoved = (Mathf.Abs(finalZoom - lastZoom) > Mathf.Epsilon);

		if(rageParent != null)
		{
			// This counter-scale works as follows: at zoom 2 the scale is 0.5, so scale times zoom
			// stays 1.
			rageParent.localScale = Vector3.one * (1f / finalZoom);
		}

		// direct control - for debug purposes for now
		if(directControl)
		{
			// A NaN axis gives a fixed speed of 10. Otherwise the axis is scaled by the dead zone:
			// with a dead zone of 0.2 and a Left axis of -0.6, x = 10 × (-0.6 + 0.2) / 0.2 = -20.
			// Left is checked before Right and Down before Up, so each axis takes only one
			// direction per frame.
			Vector3 directMoveVelocity = Vector3.zero;

			if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Left))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Left, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					directMoveVelocity.x = -10f;
				}
				else
				{
					directMoveVelocity.x = 10f * (axisAmount + SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}
			}
			else if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Right))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Right, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					directMoveVelocity.x = 10f;
				}
				else
				{
					directMoveVelocity.x = 10f * (axisAmount - SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}
			}

			if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Down, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					directMoveVelocity.y = -10f;
				}
				else
				{
					directMoveVelocity.y = -10f * (axisAmount - SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}
			}
			else if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Up, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					directMoveVelocity.y = 10f;
				}
				else
				{
					directMoveVelocity.y = -10f * (axisAmount + SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}
			}

			float zoomChangeSpeed = 0f;

			if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Dash))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Dash, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					zoomChangeSpeed = 1f;
				}
				else
				{
					zoomChangeSpeed = 1f * (axisAmount - SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}

				Debug.Log("Dash: " + axisAmount + " vs " + SingletonResource<InputManager>.Instance.axisDeadZone);
			}
			else if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Block))
			{
				float axisAmount = SingletonResource<InputManager>.Instance.GetActionAxis(InputManager.ActionType.Block, InputManager.AxisAccessMethod.First, false);

				if(float.IsNaN(axisAmount))
				{
					zoomChangeSpeed = -1f;
				}
				else
				{
					zoomChangeSpeed = 1f * (axisAmount + SingletonResource<InputManager>.Instance.axisDeadZone) * (1f / SingletonResource<InputManager>.Instance.axisDeadZone);
				}

				Debug.Log("Block: " + axisAmount + " vs " + SingletonResource<InputManager>.Instance.axisDeadZone);
			}

			// Zoom speed is scaled by the current zoom, so the change is proportional. Movement
			// and zoom speed are scaled by directControlMoveSpeed and frame time, and Translate
			// moves this object in its own local space.
			zoomChangeSpeed *= finalZoom;
			zoomChangeSpeed *= directControlMoveSpeed;

			directMoveVelocity *= directControlMoveSpeed;
			directMoveVelocity *= Time.deltaTime;
			zoomChangeSpeed *= Time.deltaTime;

			transform.Translate(directMoveVelocity);
			finalZoom += zoomChangeSpeed;
		}

		// Runs after zoom has been applied, so the oblique camera is placed using this frame's
		// cameras.
		AdjustCameraPosition();

		if(updateMaxXEveryFrame || updateMinXEveryFrame)
		{
			// track min x/max x with anim
			float trackingX = transform.position.x + obliqueCamera.transform.localPosition.x;

			currentMinX = Mathf.Max(currentMinX, trackingX);
			currentMaxX = Mathf.Min(currentMaxX, trackingX);

			for(int i = 0; i < cameraFollows.Length; i++)
			{
				if(updateMinXEveryFrame)
				{
					cameraFollows[i].minX = Mathf.Max(cameraFollows[i].minX, trackingX);
				}

				if(updateMaxXEveryFrame)
				{
					cameraFollows[i].maxX = Mathf.Min(cameraFollows[i].maxX, trackingX);
				}
			}
		}

		// lightning flash effect
		if(flashTime < flashDuration)
		{
			flashTime += TimeUtils.GetDeltaTime(TimeScaleType.World);

			float flashAmount = 0f;

			if(flash != null)
			{
				flashAmount = flash.curve.Evaluate(flashTime);
			}
			else
			{
				flashAmount = Mathf.Sin(Mathf.PI * (flashTime / flashDuration)); // hardcoded flash thing
			}

			Shader.SetGlobalFloat("_LightningMixFactor", flashAmount);

			if(whiteFlashSprite != null)
			{
				if(!whiteFlashSprite.gameObject.activeSelf)
				{
					whiteFlashSprite.gameObject.SetActive(true);
				}

				Color clr = whiteFlashSprite.color;
				clr.a = flashAmount;
				whiteFlashSprite.color = clr;
			}

			if(flash != null)
			{
				// soundList was sorted by time in Flash, so due triggers are always at the front.
				// Each one is played and removed, so it fires once per flash. One long frame can
				// fire several triggers.
				while(flash.soundList.Count > 0 && flashTime >= flash.soundList[0].time)
				{
					MasterAudio.PlaySound(flash.soundList[0].soundName);
					flash.soundList.RemoveAt(0);
				}
			}

			// On the frame that reaches the duration, the white sprite is hidden.
			if(flashTime >= flashDuration)
			{
				// turn it off
				if(whiteFlashSprite != null)
				{
					whiteFlashSprite.gameObject.SetActive(false);
				}
			}
		}

		// Bloom is written only when its state differs from the option, so changes in settings
		// apply within a frame.
		if(bloomEffect != null && bloomEffect.enabled != GlobalVariables.bloomEnabled)
		{
			bloomEffect.enabled = GlobalVariables.bloomEnabled;
		}

        // AA is reconciled only on a mismatch. For example, going from Medium to High turns aa1
        // off and then aa2 on, so the two are never enabled together.
        if (GlobalVariables.antiAliasing == GameOption.Off && ((aa1Effect != null && aa1Effect.enabled) || (aa2Effect != null && aa2Effect.enabled)))
        {
            if (aa2Effect != null)
            {
                aa2Effect.enabled = false;
            }

            if (aa1Effect != null)
            {
                aa1Effect.enabled = false;
            }
        }
        else if (GlobalVariables.antiAliasing == GameOption.Medium && aa1Effect != null && !aa1Effect.enabled)
        {
            if (aa2Effect != null)
            {
                aa2Effect.enabled = false;
            }

            aa1Effect.enabled = true;
        }
        else if (GlobalVariables.antiAliasing == GameOption.High && aa2Effect != null && !aa2Effect.enabled)
        {
            if (aa1Effect != null)
            {
                aa1Effect.enabled = false;
            }

            aa2Effect.enabled = true;
        }

		// Stored for the next frame's comparison.
		lastZoom = finalZoom;
	}

	/// <summary>
	/// Example: with the environment camera at z -10 and the focal point at z 0,
	/// forwardFromBackground is -10. At 30°, tan ≈ 0.577, so obliqueYDist ≈ -5.77, and the oblique
	/// camera sits at the environment local position plus (0, -5.77 + obliqueYOffset, 0). The
	/// method returns early without both tk2d cameras and needs obliqueFocalPoint set.
	/// </summary>
	void AdjustCameraPosition()
	{
		if(obliqueCamera == null || environmentCamera == null)
		{
			return;
		}

		Transform obliqueCameraTransform = obliqueCamera.transform;
		Transform environmentCameraTransform = environmentCamera.transform;

		// calculate oblique distance
		float forwardFromBackground = environmentCameraTransform.position.z - obliqueFocalPoint.transform.position.z;
		float obliqueYDist = forwardFromBackground * Mathf.Tan(obliqueCameraAngle * Mathf.Deg2Rad);

		obliqueCamera.CameraSettings.obliqueYAngle = obliqueCameraAngle;
		obliqueCameraTransform.localPosition = environmentCameraTransform.localPosition + new Vector3(0f, obliqueYDist + obliqueYOffset, 0f);

		obliqueExtraCamera.CopyFrom(obliqueCameraBase); // so that the oblique angle is taken into account properly

		// CopyFrom overwrites every camera setting, including clear flags, culling mask, target
		// texture and depth. Each offscreen camera's own values are therefore reapplied after
		// copying, and the projection matrix is assigned explicitly. Only enabled cameras are
		// refreshed: shadow and battlefield distortion follow the oblique camera, mask, background
		// distortion and background lighting follow the environment camera, and foreground
		// lighting follows the foreground camera.
		if(Application.isPlaying)
		{
			if(shadowCamera.enabled)
			{
				shadowCamera.CopyFrom(obliqueCameraBase);
				shadowCamera.projectionMatrix = obliqueCameraBase.projectionMatrix;
				shadowCamera.clearFlags = CameraClearFlags.SolidColor;
				shadowCamera.backgroundColor = new Color(1f, 1f, 1f, 0f);
				shadowCamera.cullingMask = 1 << LayerMask.NameToLayer("Shadow");
				shadowCamera.targetTexture = shadowRTT;
				shadowCamera.depth = ShadowCameraDepth;
				shadowCamera.eventMask = 0;
			}

			if(GlobalVariables.distortionEnabled && distortionBattlefieldCamera.enabled)
			{
				distortionBattlefieldCamera.CopyFrom(obliqueCameraBase);
				distortionBattlefieldCamera.projectionMatrix = obliqueCameraBase.projectionMatrix;
				distortionBattlefieldCamera.clearFlags = CameraClearFlags.SolidColor;
				distortionBattlefieldCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
				distortionBattlefieldCamera.cullingMask = 1 << LayerMask.NameToLayer("DistortionBattlefield");
				distortionBattlefieldCamera.targetTexture = distortionBattlefieldRTT;
				distortionBattlefieldCamera.depth = DistortionBattlefieldCameraDepth;
				distortionBattlefieldCamera.eventMask = 0;
			}
			
			if(shadowMaskCamera.enabled)
			{
				shadowMaskCamera.CopyFrom(environmentCameraBase);
				shadowMaskCamera.projectionMatrix = environmentCameraBase.projectionMatrix;
				shadowMaskCamera.clearFlags = CameraClearFlags.SolidColor;
				shadowMaskCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
				shadowMaskCamera.cullingMask = 1 << LayerMask.NameToLayer("ShadowMask");
				shadowMaskCamera.targetTexture = shadowMaskRTT;
				shadowMaskCamera.depth = ShadowMaskCameraDepth;
				shadowMaskCamera.eventMask = 0;
			}
			
			if(GlobalVariables.distortionEnabled && distortionBackgroundCamera.enabled)
			{
				distortionBackgroundCamera.CopyFrom(environmentCameraBase);
				distortionBackgroundCamera.projectionMatrix = environmentCameraBase.projectionMatrix;
				distortionBackgroundCamera.clearFlags = CameraClearFlags.SolidColor;
				distortionBackgroundCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
				distortionBackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer("DistortionBackground");
				distortionBackgroundCamera.targetTexture = distortionBackgroundRTT;
				distortionBackgroundCamera.depth = DistortionBackgroundCameraDepth;
				distortionBackgroundCamera.eventMask = 0;
			}
			
			if(lightingBackgroundCamera.enabled)
			{
				lightingBackgroundCamera.CopyFrom(environmentCameraBase);
				lightingBackgroundCamera.projectionMatrix = environmentCameraBase.projectionMatrix;
				lightingBackgroundCamera.clearFlags = CameraClearFlags.SolidColor;
				lightingBackgroundCamera.backgroundColor = Color.black;
				lightingBackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer("LightingBackground");
				lightingBackgroundCamera.targetTexture = lightingBackgroundRTT;
				lightingBackgroundCamera.depth = LightingBackgroundCameraDepth;
				lightingBackgroundCamera.eventMask = 0;
			}
			
			if(lightingForegroundCamera.enabled)
			{
				lightingForegroundCamera.CopyFrom(foregroundCameraBase);
				lightingForegroundCamera.projectionMatrix = foregroundCameraBase.projectionMatrix;
				lightingForegroundCamera.clearFlags = CameraClearFlags.SolidColor;
				lightingForegroundCamera.backgroundColor = Color.black;
				lightingForegroundCamera.cullingMask = 1 << LayerMask.NameToLayer("LightingForeground");
				lightingForegroundCamera.targetTexture = lightingForegroundRTT;
				lightingForegroundCamera.depth = LightingForegroundCameraDepth;
				lightingForegroundCamera.eventMask = 0;
			}
		}
	}

	// callback for environment camera
	void OnBackgroundPreRender()
	{
		// Runs just before the environment camera draws. Shader globals are shared by all cameras,
		// so this rebinds the background's own ambient, lighting texture, a light depth factor of
		// 1 and the LightDepthSettings range. The distortion texture is bound when distortion is
		// enabled, otherwise the black square.
		Shader.SetGlobalVector("_DistortionCoordOffset", Vector4.zero);
		Shader.SetGlobalColor("_AmbientColor", backgroundAmbient);
		Shader.SetGlobalTexture("_LightTex", lightingBackgroundRTT);
		Shader.SetGlobalFloat("_LightDepth", backgroundLightSettings.lightDepth);
        Shader.SetGlobalFloat("_LightDepthFactor", 1f);
        Shader.SetGlobalFloat("_LightStart", backgroundLightSettings.startDepth);
        Shader.SetGlobalFloat("_LightEnd", backgroundLightSettings.endDepth);

        if(GlobalVariables.distortionEnabled)
        {
            Shader.SetGlobalTexture("_DistortionTex", distortionBackgroundRTT);
        }
        else
        {
            Shader.SetGlobalTexture("_DistortionTex", blackSquareTex);
        }
    }

    /// <summary>
    /// lastCameraPos is written in the foreground pre-render, which runs last by depth. When the
    /// next frame's background post-render reads it, it holds the previous frame's camera position.
    /// </summary>
    Vector3 lastCameraPos = Vector3.zero;
    Vector3 lastCameraPos2 = Vector3.zero;

    void OnBackgroundPostRender()
    {
		// HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
		if(shadowsShader == null)
		{
			shadowsShader = Shader.Find("Melroto/Apply Shadows");
		}

		if(shadowsMaterial == null)
		{
			shadowsMaterial = new Material(shadowsShader);
			shadowsMaterial.hideFlags = HideFlags.HideAndDontSave;
		}

		// The offset is the change in viewport position since last frame. For example, current x
		// 0.50 and last x 0.48 give (0.02, 0). It is applied only to a texture whose camera is
		// disabled, since that texture was not redrawn this frame. An enabled camera gets a zero
		// offset.
		Vector3 currentCameraPos = cameraTransform.position; // oblique angle + background camera
		Vector3 currentCameraPosInBackgroundViewport = environmentCameraBase.WorldToViewportPoint(currentCameraPos);
		Vector3 lastCameraPosInBackgroundViewport = environmentCameraBase.WorldToViewportPoint(lastCameraPos);

		Vector4 offsetCoords = new Vector4(currentCameraPosInBackgroundViewport.x - lastCameraPosInBackgroundViewport.x, currentCameraPosInBackgroundViewport.y - lastCameraPosInBackgroundViewport.y, 0f, 0f);
		Vector4 noOffsetCoords = Vector4.zero;

		shadowsMaterial.SetTexture("_MainTex", shadowRTT);
		shadowsMaterial.SetTexture("_MaskTex", shadowMaskRTT);

		shadowsMaterial.SetVector("_CoordOffset0", shadowCamera.enabled ? noOffsetCoords : offsetCoords);
		shadowsMaterial.SetVector("_CoordOffset1", shadowMaskCamera.enabled ? noOffsetCoords : offsetCoords);

		// Draws a full-screen quad in the 0..1 orthographic space with matching UVs, using the
		// shadow material. This composites shadows over what the environment camera just drew,
		// before the battlefield cameras render.
		GL.PushMatrix();
		shadowsMaterial.SetPass(0);
		GL.LoadOrtho();
		GL.Begin(GL.QUADS);
		GL.Color(Color.white);
		GL.TexCoord2(0f, 1f);
		GL.Vertex3(0f, 1f, -1f);

		GL.TexCoord2(1f, 1f);
		GL.Vertex3(1f, 1f, -1f);

		GL.TexCoord2(1f, 0f);
		GL.Vertex3(1f, 0f, -1f);

		GL.TexCoord2(0f, 0f);
		GL.Vertex3(0f, 0f, -1f);
		GL.End();
		GL.PopMatrix();
    }

    // callback for battlefield camera
    void OnObliquePreRender()
    {
        // The battlefield binds its own ambient, the foreground lighting texture and a depth
        // factor of 0, plus its own distortion texture or the black square.
        Shader.SetGlobalVector("_DistortionCoordOffset", Vector4.zero);
        Shader.SetGlobalColor("_AmbientColor", battlefieldAmbient);
        Shader.SetGlobalTexture("_LightTex", lightingForegroundRTT);
        Shader.SetGlobalFloat("_LightDepthFactor", 0f);

        if(GlobalVariables.distortionEnabled)
        {
            Shader.SetGlobalTexture("_DistortionTex", distortionBattlefieldRTT);
		}
        else
		{
            Shader.SetGlobalTexture("_DistortionTex", blackSquareTex);
		}
	}

    // callback for foreground camera
    void OnForegroundPreRender()
    {
        // The foreground gets the black light texture and a depth factor of 0, so lighting adds
        // nothing. It does not touch _DistortionTex or _DistortionCoordOffset, which keep whatever
        // was last set. It then records the camera position for the next frame's shadow offset.
        Shader.SetGlobalColor("_AmbientColor", foregroundAmbient);
        Shader.SetGlobalTexture("_LightTex", blackSquareTex);
        Shader.SetGlobalFloat("_LightDepthFactor", 0f);

        lastCameraPos2 = lastCameraPos;
        lastCameraPos = cameraTransform.position;
    }

    /// <summary>
    /// Sets the global ambient values
    /// </summary>
    public void SetGlobalAmbient(Color clr)
	{
        // The new colour shows from the next render through the pre-render callbacks.
        // effectAmbient is not changed.
        backgroundAmbient = clr;
        battlefieldAmbient = clr;
        foregroundAmbient = clr;
    }

    public bool RenderEnabled
    {
        set
        {
            // The setter toggles the Camera component of every tk2d child. The getter reports only
            // the first child's state.
            for (int i = 0; i < childCameras.Length; i++)
            {
                childCameras[i].GetComponent<Camera>().enabled = value;
            }
        }

        get
        {
            return childCameras[0].GetComponent<Camera>().enabled; // hack
        }
    }

    public bool LightingEnabled
    {
        set
        {
            // Setting false disables both lighting cameras and clears their textures to black, so
            // shaders sampling them see no light rather than the last frame. Setting true only
            // stores the flag, and Update re-enables the cameras on the next frame.
            lightingEnabled = value;

            if (value == false)
            {
                if (lightingBackgroundCamera != null)
                {
                    lightingBackgroundCamera.enabled = false;
                }

                if (lightingForegroundCamera != null)
                {
                    lightingForegroundCamera.enabled = false;
                }

                if (lightingBackgroundRTT != null)
                {
                    RenderTexture.active = lightingBackgroundRTT;
                    GL.Clear(true, true, Color.black);
                }

                if (lightingForegroundRTT != null)
                {
                    RenderTexture.active = lightingForegroundRTT;
                    GL.Clear(true, true, Color.black);
                }
            }
        }

        get
        {
            return lightingEnabled;
        }
    }

    public bool ShadowsEnabled
    {
        set
        {
            // The clear values match the shadow and mask cameras' own clear colours, so disabled
            // shadows read as if nothing was drawn. Setting true only stores the flag.
            shadowsEnabled = value;

            if (value == false)
            {
                if (shadowCamera != null)
                {
                    shadowCamera.enabled = false;
                }

                if (shadowMaskCamera != null)
                {
                    shadowMaskCamera.enabled = false;
                }

                if (shadowRTT != null)
                {
                    RenderTexture.active = shadowRTT;
                    GL.Clear(true, true, new Color(1f, 1f, 1f, 0f));
                }

                if (shadowMaskRTT != null)
                {
                    RenderTexture.active = shadowMaskRTT;
                    GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        get
        {
            return shadowsEnabled;
        }
    }

    public bool BackgroundDistortionEnabled
    {
        set
        {
            // Only background distortion is affected. The battlefield distortion camera still
            // follows the global option.
            backgroundDistortionEnabled = value;

            if (value == false)
            {
                if (distortionBackgroundCamera != null)
                {
                    distortionBackgroundCamera.enabled = false;
                }

                if (distortionBackgroundRTT != null)
                {
                    RenderTexture.active = distortionBackgroundRTT;
                    GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        get
        {
            return backgroundDistortionEnabled;
        }
    }

    public Rect ViewportRect
    {
        set
        {
            // The setter applies the rect to all three scene cameras. The getter reads the
            // environment camera only.
            environmentCamera.CameraSettings.rect = value;
            obliqueCamera.CameraSettings.rect = value;
            foregroundCamera.CameraSettings.rect = value;
        }

        get
        {
            return environmentCamera.CameraSettings.rect;
        }
    }

    public Camera ObliqueCameraBase
    {
        get
        {
            return obliqueCameraBase;
        }
    }

    public LockedCameraFollow[] CameraFollows
    {
        get
        {
            return cameraFollows;
        }
    }

    public bool DirectControl
    {
        get
        {
            return directControl;
        }

        set
        {
            directControl = value;
        }
    }

	public Texture2D CurrentLUT
    {
        get
        {
            // Returns the lookup table currently set on colorEffect.
            return colorEffect.LutTexture;
        }
    }

    public void BlendLUT(Texture2D lut, float time)
    {
        // Delegates the timed blend to colorEffect, passing null as the third argument.
        colorEffect.BlendTo(lut, time, null);
    }

    public void SetLUT(Texture2D lut)
    {
        // The blend amount is zeroed before the texture is set, so the new lookup table takes
        // effect at once with no blend.
        colorEffect.BlendAmount = 0f;
        colorEffect.LutTexture = lut;
    }

    public void ForceUpdateZoom()
    {
		// Uses the same clamp as Update but applies it immediately, also enabling each tk2d camera
		// component, then re-places the oblique camera. Zoom changes therefore show without
		// waiting for the next Update.
		float finalZoom = Mathf.Clamp(zoom + extraZoom, 0.01f, 10f);

        for(int i = 0; i < childCameras.Length; i++)
        {
            childCameras[i].ZoomFactor = finalZoom;
            childCameras[i].enabled = true;
        }

        AdjustCameraPosition();
    }

    void InitSceneRenderTexture()
    {
        // Releases any existing scene texture. It then either creates a full-screen ARGBHalf
        // texture with a 24-bit depth buffer or, when useMSAA is false, sets the field to null.
        // Callers treat null as drawing the scene cameras straight to the screen.
        if (sceneRTT != null)
        {
            sceneRTT.Release();
        }

        bool useMSAA = false;
        int width = Screen.width;
        int height = Screen.height;

        if(useMSAA)
        {
            sceneRTT = new RenderTexture(width, height, 24, RenderTextureFormat.ARGBHalf);
            sceneRTT.autoGenerateMips = false;
            sceneRTT.antiAliasing = 1;
            sceneRTT.Create();
        }
        else
        {
            sceneRTT = null;
        }
    }

    /// <summary>
    /// Unlike the resize path, this rebuilds every texture unconditionally and calls Create so each
    /// exists at once. It cancels any pending countdown, records the size, clears the screen,
    /// resets culling matrices, retargets every camera, renders one black frame and rebinds the
    /// callbacks. It dereferences the offscreen cameras and textures, so it needs Awake to have run
    /// in play mode.
    /// </summary>
    public void ForceResetRendering()
    {
        // the problem here is a single frame. This whole rendering scenario is a bit precarious.
        // We should be able to handle these things without flickering...
        int width = Screen.width;
        int height = Screen.height;

        int divisor = 4;

        if (GlobalVariables.environmentDetail != GameOption.Off)
        {
            divisor = 2;
        }

        lightingBackgroundRTT.Release();
        // The lighting textures here get a 16-bit depth buffer, unlike those made in Awake and
        // Update.
        lightingBackgroundRTT = new RenderTexture(width / divisor, height / divisor, 16, RenderTextureFormat.ARGBHalf);
        lightingBackgroundRTT.autoGenerateMips = false;
        lightingBackgroundRTT.antiAliasing = 1;
        lightingBackgroundRTT.Create();

        lightingForegroundRTT.Release();
        lightingForegroundRTT = new RenderTexture(width / divisor, height / divisor, 16, RenderTextureFormat.ARGBHalf);
        lightingForegroundRTT.autoGenerateMips = false;
        lightingForegroundRTT.antiAliasing = 1;
        lightingForegroundRTT.Create();

        divisor = 2;

        if (GlobalVariables.environmentDetail != GameOption.Off)
        {
            divisor = 1;
        }

        shadowRTT.Release();
        shadowRTT = new RenderTexture(width / divisor, height / divisor, 16, RenderTextureFormat.ARGBHalf);
        shadowRTT.autoGenerateMips = false;
        shadowRTT.antiAliasing = 1;
        shadowRTT.Create();

        shadowMaskRTT.Release();
        shadowMaskRTT = new RenderTexture(width, height, 16, RenderTextureFormat.ARGBHalf);
        shadowMaskRTT.autoGenerateMips = false;
        shadowMaskRTT.antiAliasing = 1;
        shadowMaskRTT.Create();

        if (distortionBackgroundRTT != null)
        {
            distortionBackgroundRTT.Release();
        }
        // Here the distortion textures are always quarter size and are created whatever the
        // distortion option.
        distortionBackgroundRTT = new RenderTexture(width / 4, height / 4, 16, RenderTextureFormat.RGB565);
        distortionBackgroundRTT.autoGenerateMips = false;
        distortionBackgroundRTT.antiAliasing = 1;
        distortionBackgroundRTT.Create();

        if (distortionBattlefieldRTT != null)
        {
            distortionBattlefieldRTT.Release();
        }
        distortionBattlefieldRTT = new RenderTexture(width / 4, height / 4, 16, RenderTextureFormat.RGB565);
        distortionBattlefieldRTT.autoGenerateMips = false;
        distortionBattlefieldRTT.antiAliasing = 1;
        distortionBattlefieldRTT.Create();

        InitSceneRenderTexture();

        remakeRTTs = 0f;
        lastScreenWidth = width;
        lastScreenHeight = height;

        // Setting RenderTexture.active to null makes GL.Clear act on the screen.
        RenderTexture.active = null;
        GL.Clear(true, true, Color.black);

        // ResetCullingMatrix makes each camera cull from its own projection and world matrices
        // again.
        foregroundCameraBase.ResetCullingMatrix();
        obliqueCameraBase.ResetCullingMatrix();
        environmentCameraBase.ResetCullingMatrix();

        // the targets don't get reset it seems like
        shadowMaskCamera.targetTexture = shadowMaskRTT;
        shadowCamera.targetTexture = shadowRTT;

        lightingBackgroundCamera.targetTexture = lightingBackgroundRTT;
        lightingForegroundCamera.targetTexture = lightingForegroundRTT;

        distortionBackgroundCamera.targetTexture = distortionBackgroundRTT;
        distortionBattlefieldCamera.targetTexture = distortionBattlefieldRTT;

        environmentCameraBase.targetTexture = sceneRTT;
        obliqueCameraBase.targetTexture = sceneRTT;
        foregroundCameraBase.targetTexture = sceneRTT;

        if (sceneRTT == null)
        {
            sceneImage.gameObject.SetActive(false);
            sceneTextureCamera.enabled = false;
        }
        else
        {
            sceneImage.gameObject.SetActive(true);
            sceneImage.texture = sceneRTT;
            sceneTextureCamera.enabled = true;
            sceneTextureCamera.gameObject.SetActive(true);
        }

        // render a black frame so that we don't get random junk for a frame
        environmentCamera.GetComponent<PreRenderEvent>().PreRender = null;
        environmentCamera.GetComponent<PostRenderEvent>().PostRender = null;

        obliqueCamera.GetComponent<PreRenderEvent>().PreRender = null;
        foregroundCamera.GetComponent<PreRenderEvent>().PreRender = null;

        // Each scene camera renders once to the screen with a solid black clear, and then its
        // clear flags and colour are restored. Its targetTexture stays null afterwards.
        Camera c = foregroundCameraBase;
        CameraClearFlags cc = c.clearFlags;
        Color backgroundColor = c.backgroundColor;
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = Color.black;
        c.targetTexture = null;
        c.Render();
        c.clearFlags = cc;
        c.backgroundColor = backgroundColor;

        c = obliqueCameraBase;
        cc = c.clearFlags;
        backgroundColor = c.backgroundColor;
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = Color.black;
        c.targetTexture = null;
        c.Render();
        c.clearFlags = cc;
        c.backgroundColor = backgroundColor;

        c = environmentCameraBase;
        cc = c.clearFlags;
        backgroundColor = c.backgroundColor;
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = Color.black;
        c.targetTexture = null;
        c.Render();
        c.clearFlags = cc;
        c.backgroundColor = backgroundColor;

        environmentCamera.GetComponent<PreRenderEvent>().PreRender += OnBackgroundPreRender;
        environmentCamera.GetComponent<PostRenderEvent>().PostRender += OnBackgroundPostRender;

        obliqueCamera.GetComponent<PreRenderEvent>().PreRender += OnObliquePreRender;
        foregroundCamera.GetComponent<PreRenderEvent>().PreRender += OnForegroundPreRender;

        // Effect states are synced with the options again after the reset.
        for (int i = 0; i < distortionEffects.Length; i++)
        {
            distortionEffects[i].enabled = GlobalVariables.distortionEnabled;
        }

        if (bloomEffect != null)
        {
            bloomEffect.enabled = GlobalVariables.bloomEnabled;
        }
    }

    /// <summary>
    /// Tweens a value from 0 to 1 over time in unscaled time. The first 30% eases in cubically to
    /// strength, and the rest springs back elastically to 0. With time 1 and strength 0.1, val 0.15
    /// gives t 0.5 and extraZoom 0.0125, val 0.3 gives 0.1, and val 1 gives 0. Any running "zoom"
    /// tween is stopped and extraZoom reset first, so two punches never overlap.
    /// </summary>
    public void PunchZoom(float time, float strength = 0.1f)
    {
        // some library - iTween has a bug where if you play multiple things on one object it gets mad!
        extraZoom = 0f;
        iTween.StopByName(gameObject, "zoom");

        iTween.ValueTo(gameObject,
                       iTween.Hash("name", "zoom",
                                   "from", 0f,
                                   "to", 1f,
                                   "time", time,
                                   "ignoretimescale", true,
                                   "onupdate", (Action<object>)(val =>
                                {
                                    if ((float)val <= 0.3f)
                                    {
                                        float t = ((float)val) / 0.3f;
                                        extraZoom = easeInCubic(0f, strength, t);
                                    }
                                    else
                                    {
                                        float t = ((float)val - 0.3f) / 0.7f;
                                        extraZoom = easeOutElastic(strength, 0f, t);
                                    }
                                })));
    }

    /// <summary>
    /// Computes start + (end - start)·v³. For example, v = 0.5 covers one eighth of the way.
    /// </summary>
    float easeInCubic(float start, float end, float value)
    {
        end -= start;
        return end * value * value * value + start;
    }

    /// <summary>
    /// Uses a period of 0.3 and a phase of 0.075 with a 2^(-10v) decay. v = 0 returns start and v =
    /// 1 returns end exactly. For example, start 0.1, end 0, v 0.5 gives about -0.0016, a small
    /// overshoot past the end value.
    /// </summary>
    float easeOutElastic(float start, float end, float value)
    {
        end -= start;
        float s;

        float d = 1f;
        float p = d * 0.3f;

        float a = 0f;

        if(value == 0f)
        {
            return start;
        }
        else if ((value /= d) == 1f)
        {
            return start + end;
        }

        if (a == 0f || a < Mathf.Abs(end))
        {
            a = end;
            s = p / 4f;
        }
        else
        {
            s = p / (2 * Mathf.PI) * Mathf.Asin(end / a);
        }

        return (a * Mathf.Pow(2, -10 * value) * Mathf.Sin((value * d - s) * (2 * Mathf.PI) / p) + end + start);
    }

    /// <summary>
    /// Locking stores the intersection of the requested range with the defaults. With defaults
    /// 0..100 and a request of -5..40, the follows get 0..40. Unlocking restores the defaults and
    /// animates follow tightness to 1. Both paths clear any tightness animation first.
    /// </summary>
    public void SetCameraLocking(bool locked, float minx, float maxx)
    {
        if (locked)
        {
            currentMinX = Mathf.Max(minx, defaultMinX);
            currentMaxX = Mathf.Min(maxx, defaultMaxX);

            for (int i = 0; i < cameraFollows.Length; i++)
            {
                cameraFollows[i].minX = currentMinX;
                cameraFollows[i].maxX = currentMaxX;
                cameraFollows[i].ClearTightnessAnimation();
            }
        }
        else
        {
            for (int i = 0; i < cameraFollows.Length; i++)
            {
                cameraFollows[i].minX = defaultMinX;
                cameraFollows[i].maxX = defaultMaxX;
                cameraFollows[i].ClearTightnessAnimation();
                cameraFollows[i].AnimateTightness(1.0f);
            }
        }
    }

    public float CurrentMinX
    {
        get
        {
            return currentMinX;
        }
    }

    public float CurrentMaxX
    {
        get
        {
            return currentMaxX;
        }
    }

    public void SetCameraYFollow(bool followY, float minY, float maxY)
    {
        // Applies the same Y-follow settings to every LockedCameraFollow.
        for (int i = 0; i < cameraFollows.Length; i++)
        {
            cameraFollows[i].followY = followY;
            cameraFollows[i].minY = minY;
            cameraFollows[i].maxY = maxY;
        }
    }

    // Get the world space bounds of the camera at the camera's Z position, you can pass in padding to check areas within the bounds but not actually on the screen.
    public Vector2 GetCameraBounds(float padding = 1f)
    {
        // Uses orthographicSize / zoom as the horizontal half-width around the oblique camera's x,
        // ignoring extraZoom. Padding shrinks the range on each side. Example: size 10, zoom 2,
        // camera x 50, padding 1 gives (46, 54).
        float finalZoom = Mathf.Clamp(zoom, 0.01f, 10f);
        float orthoSize = obliqueCamera.CameraSettings.orthographicSize / finalZoom;

        float camX = obliqueCamera.transform.position.x;
        cameraBounds.x = camX - orthoSize + padding;
        cameraBounds.y = camX + orthoSize - padding;

        return cameraBounds;
    }

    // Check if a world space position is within the camera's current bounds.
    public bool InsideCameraBounds(Vector3 pos, float padding = 1f)
    {
        // Same bounds as GetCameraBounds, with both ends inclusive. Only x is tested.
        float finalZoom = Mathf.Clamp(zoom, 0.01f, 10f);
        float orthoSize = obliqueCamera.CameraSettings.orthographicSize / finalZoom;

        float camX = obliqueCamera.transform.position.x;
        cameraBounds.x = camX - orthoSize + padding;
        cameraBounds.y = camX + orthoSize - padding;

        return pos.x >= cameraBounds.x && pos.x <= cameraBounds.y;
    }

    // Check if a transform is within the camera's current bounds.
    public bool InsideCameraBounds(Transform t, float padding = 1f)
    {
        return InsideCameraBounds(t.position, padding);
    }

    // Get the world space bounds that the camera is allowed to travel within.
    public Vector2 GetFullCameraBounds(float padding = 1f)
    {
        // Takes the first follow's scroll limits, widened by half a view on each side. Example:
        // minX 0, maxX 100, half-width 5, padding 1 gives (-4, 104). With no follows it returns
        // (0, 0).
        Vector2 fullBounds = new Vector2(0f, 0f);

        if(cameraFollows.Length > 0)
        {
            float finalZoom = Mathf.Clamp(zoom, 0.01f, 10f);
            float orthoSize = obliqueCamera.CameraSettings.orthographicSize / finalZoom;
            fullBounds.x = cameraFollows[0].minX - orthoSize + padding;
            fullBounds.y = cameraFollows[0].maxX + orthoSize - padding;
        }

        return fullBounds;
    }

    // Check if a world space position is within the camera's full bounds.
    public bool InsideFullCameraBounds(Vector3 pos, float padding = 1f)
    {
        // Inclusive on both ends, and returns false when there are no follows.
        if(cameraFollows.Length > 0)
        {
            float finalZoom = Mathf.Clamp(zoom, 0.01f, 10f);
            float orthoSize = obliqueCamera.CameraSettings.orthographicSize / finalZoom;

            float bx = cameraFollows[0].minX - orthoSize + padding;
            float by = cameraFollows[0].maxX + orthoSize - padding;

            return pos.x >= bx && pos.x <= by;
        }

        return false;
    }

    // Check if a transform is within the camera's full bounds.
    public bool InsideFullCameraBounds(Transform t, float padding = 1f)
    {
        return InsideFullCameraBounds(t.position, padding);
    }

    /// <summary>
    /// An empty id picks a random definition, while an unmatched id leaves flash null, which gives
    /// the 0.25 s sine flash. Triggers are copied into soundList and sorted by time, leaving
    /// soundTriggers intact so the flash can replay. Duration is the curve's last key time. Calling
    /// this during a flash restarts it.
    /// </summary>
    public void Flash(string id = "")
    {
        flash = null;

        if(flashes != null && flashes.Length > 0)
        {
            if(string.IsNullOrEmpty(id))
            {
                flash = flashes[UnityEngine.Random.Range(0, flashes.Length)];
            }
            else
            {
                for(int i = 0; i < flashes.Length; i++)
                {
                    if(flashes[i].id == id)
                    {
                        flash = flashes[i];
                        break;
                    }
                }
            }
        }

        if(flash != null)
        {
            flash.soundList.Clear();
            flash.soundList.AddRange(flash.soundTriggers);
            flash.soundList.Sort(delegate(LightningDefinition.SoundTrigger x, LightningDefinition.SoundTrigger y)
            {
                return x.time.CompareTo(y.time);
            });
        }

        flashTime = 0f;
        flashDuration = flash == null ? 0.25f : flash.curve.keys[flash.curve.length - 1].time;
        
        Shader.SetGlobalFloat("_LightningMixFactor", 0f);
    }

    public void SyncAnimatedObject()
    {
        if(cameraFollows != null && cameraFollows.Length > 0)
        {
            // Does nothing when there are no follows.
            animatedObject.position = cameraFollows[0].FollowPos;
        }
    }

    public void OnDrawGizmosSelected()
    {
        // Draws a white line from startDepth to endDepth along z from the rig's x/y at z = 0, and
        // a blue sphere at lightDepth.
        Gizmos.color = Color.white;

        Vector3 pos = transform.position;
        pos.z = 0;
        Gizmos.DrawLine(pos + (Vector3.forward * backgroundLightSettings.startDepth), pos + (Vector3.forward * backgroundLightSettings.endDepth));
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(pos + (Vector3.forward * backgroundLightSettings.lightDepth), 0.5f);
    }
}
