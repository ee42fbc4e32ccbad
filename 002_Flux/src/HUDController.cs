/*
 * Drives the shared HUD canvas. Each frame, Update fits a scale rect to a 16:9 area inside the
 * parent canvas and slides the upper and lower black bars toward their shown or hidden positions.
 * It also times out the join prompt, moves the level timer aside when two player HUDs are active,
 * and in developer mode shows a frame-rate and memory readout. Other code reaches the HUD through
 * the static Instance, set in Awake and cleared in OnDestroy, and uses the Show and Hide methods
 * for prompts, the spinner and the direction arrows. SetBlackBars and Update share
 * currentBlackBarFactor, which places both bars through the same lerp.
 */
using UnityEngine;
using System;
using System.Text;
using UnityEngine.UI;


public class HUDController : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance; the last HUDController to run Awake replaces any earlier one.
	/// </summary>
	private static HUDController inst = null;
	
	public Graphic vignetteSprite;
	public GameObject killToStartObject;
	public GameObject selectCharacterObject;
	public GameObject controlsDismissSingleObject;
	public GameObject controlsDismissDoubleObject;
	public GameObject joinPromptObject;
	public GameObject aspectRatioBarsObject;
	public GameObject cinematicBarsObject;
	public GameObject levelTimerObject;
	public GameObject spinnerObject;
	public GameObject shakeTarget;
	public GoArrow arrowGoRight;
	public GoArrow arrowGoLeft;

	public RectTransform parentCanvasRect;
	public RectTransform timerParentRect;
	public RectTransform scaleRect;
	public RectTransform upperBarRect;
	public RectTransform lowerBarRect;

	public CanvasGroup parentCanvasGroup;

	public HitStreakCounter[] hitStreakCounter;
	public InputMapController player1InputMap;

	public Text fpsText;
	public Text spinnerText;
	public Text arenaTimerText;

	/// <summary>
	/// At 0 the bars sit out by their own height, and at 1 they sit at anchored Y 0. Update moves
	/// the factor by blackBarSpeed per unscaled second, so a speed of 1 takes one second end to
	/// end.
	/// </summary>
	private float currentBlackBarFactor = 0.0f;
	public float blackBarSpeed = 1.0f;
	public bool blackBarsEnabled = true;
	public float joinPromptDuration = 5.0f;
	private float joinPromptTime = 0.0f;

	/// <summary>
	/// Remembers which X the timer was last given, so Update writes timerParentRect only when the
	/// two-player state changes.
	/// </summary>
	private bool timerIsCentered = true;

	public static HUDController Instance { get { return inst; } }

	public PlayerHUDController[] playerHUDs;

	public Camera[] hudCameras;

	public GameObject cinemaBarsParent;
	public tk2dSprite tk2dGUIFade;
	public Graphic uGUIFade;

	void Awake()
	{
		inst = this;
		aspectRatioBarsObject.SetActive(true);
		cinemaBarsParent.gameObject.SetActive(true);
		uGUIFade.gameObject.SetActive(true);

		// An eventMask of 0 stops these cameras from sending mouse events to colliders.
		for (int i = 0; i< hudCameras.Length; i++)
		{
			hudCameras[i].eventMask = 0;
		}
	}

	void Start()
	{
		// Places the bars from the starting factor before the first Update. With factor 0 the
		// upper bar sits at its own height and the lower bar at minus its height; because
		// blackBarsEnabled defaults to true, Update then slides them in.
		currentBlackBarFactor = Mathf.Clamp01(currentBlackBarFactor);
		
		upperBarRect.SetY( Mathf.Lerp( upperBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
		lowerBarRect.SetY( Mathf.Lerp( -lowerBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
	}

	bool skipEnabled = false;
	float skipShowTime = 0.0f;
	/// <summary>
	/// The last parent canvas size seen; Update recomputes the layout only when sizeDelta differs
	/// from these values.
	/// </summary>
	float lastCheckedWidth = 0.0f;
	float lastCheckedHeight = 0.0f;
	float aspectRatioCanvasHeight = 0.0f;
	
	void OnDestroy()
	{
		inst = null;
	}
	
	void Update() {
		if (parentCanvasRect == null) {
			return;
		}
		
		Vector2 parentBounds = parentCanvasRect.sizeDelta;
		float parentAspectRatio = parentBounds.x / parentBounds.y;
		
		if (parentBounds.x != lastCheckedWidth || parentBounds.y != lastCheckedHeight)
		{
			// When the canvas is narrower than 16:9 (1.7777778), both the scale rect height and
			// the 150-unit bars shrink by the ratio between the two aspects. For a 1440x1080
			// canvas the ratio is 1.333, which gives a height of 1080 * 0.75 = 810 and bars of
			// 112.5.
			if (parentAspectRatio < 1.7777778f)
			{
				float amount = parentBounds.y * (parentAspectRatio / 1.7777778f);
				scaleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, amount);
				aspectRatioCanvasHeight = amount;
				amount = 150.0f * (parentAspectRatio / 1.7777778f);
				upperBarRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, amount);
				lowerBarRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, amount);
			}
			else
			{
				scaleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentBounds.y);
				aspectRatioCanvasHeight = parentBounds.y;
				upperBarRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 150.0f);
				lowerBarRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 150.0f);
			}
			lastCheckedWidth = parentBounds.x;
			lastCheckedHeight = parentBounds.y;
		}
		
		bool isEditing = false;
		float speed = Time.unscaledDeltaTime * blackBarSpeed;
		// Each branch checks the direction of the factor, so an already settled factor leaves
		// isEditing false and the bars are not rewritten.
		if (blackBarsEnabled && currentBlackBarFactor < 1.0f)
		{
			currentBlackBarFactor += speed;
			isEditing = true;
		}
		if (!blackBarsEnabled && currentBlackBarFactor > 0.0f)
		{
			currentBlackBarFactor -= speed;
			isEditing = true;
		}
		
		if (isEditing)
		{
			// The clamp follows the step because a large unscaled delta can push the factor past 0
			// or 1.
			currentBlackBarFactor = Mathf.Clamp01(currentBlackBarFactor);
			
			// The lerp gives the bar's full height at 0 (upper +h, lower -h) and 0 at factor 1.
			// For example, a height of 150 and a factor of 0.5 put the upper bar at Y 75 and the
			// lower bar at -75.
			upperBarRect.SetY( Mathf.Lerp( upperBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
			lowerBarRect.SetY( Mathf.Lerp( -lowerBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
		}
		
		Vector2 skipPos = Vector2.zero;
		
		// The prompt counts unscaled time, so it still expires while time is scaled down; ShowJoin
		// resets the count.
		if (joinPromptObject != null && joinPromptObject.activeSelf)
		{
			speed = Time.unscaledDeltaTime;
			joinPromptTime += speed;
			if (joinPromptTime >= joinPromptDuration)
			{
				joinPromptObject.SetActive(false);
			}
		}

		// When the first two player HUDs are both active, the timer moves to X 100. The else
		// branch recenters it once either HUD is off or fewer than two exist.
		if (playerHUDs.Length >= 2 && playerHUDs[0].gameObject.activeSelf && playerHUDs[1].gameObject.activeSelf && timerIsCentered)
		{
			timerParentRect.SetX(100.0f);
			timerIsCentered = false;
		}
		else if ((playerHUDs.Length < 2 || !playerHUDs[0].gameObject.activeSelf || !playerHUDs[1].gameObject.activeSelf) && !timerIsCentered)
		{
			timerParentRect.SetX(0.0f);
			timerIsCentered = true;
		}

		// The input map and the fps readout follow GlobalVariables.developerMode each frame, and
		// SetActive runs only when the active state differs.
		if (player1InputMap != null)
		{
			if (GlobalVariables.developerMode && !player1InputMap.gameObject.activeSelf) player1InputMap.gameObject.SetActive(true);
			else if (!GlobalVariables.developerMode && player1InputMap.gameObject.activeSelf) player1InputMap.gameObject.SetActive(false);
		}

		if (fpsText != null)
		{
			bool dev = GlobalVariables.developerMode;
			if (dev && !fpsText.gameObject.activeSelf) fpsText.gameObject.SetActive(true);
			else if (!dev && fpsText.gameObject.activeSelf) fpsText.gameObject.SetActive(false);

			if (dev)
			{
				frameTime += Time.unscaledDeltaTime;
				frameCount++;

				// Counts seconds since the managed heap last shrank; any drop in GC.GetTotalMemory
				// resets the count.
				timeSinceCollection += Time.unscaledDeltaTime;
				var totalMem = System.GC.GetTotalMemory(false);
				if (totalMem < lastTotalMemory) timeSinceCollection = 0.0f;
				lastTotalMemory = totalMem;

				// Per-frame fps feeds the min/max pair; a zero delta is skipped to avoid dividing
				// by zero.
				if (Time.unscaledDeltaTime > 0.0f)
				{
					var fps = Mathf.RoundToInt(1.0f / Time.unscaledDeltaTime);
					lowestFPS = fps < lowestFPS ? fps : lowestFPS;
					highestFPS = fps > highestFPS ? fps : highestFPS; 
				}

				// Every half second of unscaled time, the text shows the average fps (frames /
				// elapsed, so 31 frames in 0.52 s gives 60), then the lowest/highest single-frame
				// fps and the collection timer. The counters then reset, with lowest set to 1000
				// so the next real frame replaces it.
				if (frameTime >= 0.5f && frameCount > 0)
				{
					debugStringBuilder.Length = 0;
					debugStringBuilder.Append(Mathf.RoundToInt(frameCount / frameTime));
					debugStringBuilder.AppendLine();
					debugStringBuilder.Append("(");
					debugStringBuilder.Append(lowestFPS);
					debugStringBuilder.Append("/");
					debugStringBuilder.Append(highestFPS);
					debugStringBuilder.AppendLine(")");
					debugStringBuilder.Append("Collect dt: ");
					debugStringBuilder.AppendFormat("{0:0.00}", timeSinceCollection);
					debugStringBuilder.AppendLine();
					fpsText.text = debugStringBuilder.ToString();

					frameTime = 0.0f;
					frameCount = 0;
					highestFPS = 0;
					lowestFPS = 1000;
				}
			}
		}
	}

	private int frameCount = 0;
	private int highestFPS = 0;
	private int lowestFPS = 1000;
	private long lastTotalMemory = 0;
	private float frameTime = 0.0f;
	private float timeSinceCollection = 0.0f;
	
	private StringBuilder debugStringBuilder = new StringBuilder();
	
	public void SetParentCanvasActive(bool val)
	{
		// Hides the canvas through the group alpha rather than by deactivating it, so its objects
		// stay active while invisible.
		parentCanvasGroup.alpha = val ? 1.0f : 0.0f;
	}
	
	/// <summary>
	/// Clears both control-dismiss prompts, then shows character select when LevelController
	/// reports no players and the kill-to-start prompt otherwise.
	/// </summary>
	public void ShowStart()
	{
		controlsDismissSingleObject.SetActive(false);
		controlsDismissDoubleObject.SetActive(false);

		killToStartObject.SetActive(false);
		selectCharacterObject.SetActive(false);

		if (LevelController.Instance.PlayerCount == 0) selectCharacterObject.SetActive(true);
		else killToStartObject.SetActive(true);
	}
	
	public void HideStart()
	{
		killToStartObject.SetActive(false);
		selectCharacterObject.SetActive(false);
	}
	
	public void ShowJoin()
	{
		if (joinPromptObject != null)
		{
			joinPromptObject.SetActive(true);
			joinPromptTime = 0.0f;
		}
	}
	
	public void HideJoin()
	{
		if (joinPromptObject != null)
		{
			joinPromptObject.SetActive(false);
		}
	}

	public void ShowSpinner(string label)
	{
		if (spinnerObject != null)
		{
			spinnerObject.SetActive(true);
			spinnerText.text = label;
			spinnerText.gameObject.SetActive(!string.IsNullOrEmpty(label));
		}
	}

	public void HideSpinner()
	{
		if (spinnerObject != null)
		{
			spinnerObject.SetActive(false);
		}
	}

	/// <summary>
	/// True while either of the start prompts set by ShowStart is visible.
	/// </summary>
	public bool StartActive
	{
		get
		{
			return selectCharacterObject.activeSelf || killToStartObject.activeSelf;
		}
	}

	/// <summary>
	/// With animate true, only the target changes and Update slides the bars. With animate false,
	/// the factor snaps to 0 or 1 and the bars move at once.
	/// </summary>
	public void SetBlackBars(bool active, bool animate = true)
	{
		blackBarsEnabled = active;
		if (!animate)
		{
			currentBlackBarFactor = active ? 1.0f : 0.0f;
			Vector2 baseHeight = Vector2.zero;
			currentBlackBarFactor = Mathf.Clamp01(currentBlackBarFactor);
			
			upperBarRect.SetY( Mathf.Lerp( upperBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
			lowerBarRect.SetY( Mathf.Lerp( -lowerBarRect.sizeDelta.y, 0.0f, currentBlackBarFactor ) );
		}
	}

	public bool BlackBars { get { return blackBarsEnabled; } }
	public float BlackBarFactor { get { return currentBlackBarFactor; } }
	/// <summary>
	/// The lower bar's height, which Update always sizes equal to the upper bar's height.
	/// </summary>
	public float BlackBarHeight { get { return lowerBarRect.sizeDelta.y; } }
	public float UpperBarPosition { get { return upperBarRect.anchoredPosition.y; } }
	/// <summary>
	/// Negated so a shown lower bar reads 0 and a hidden one reads its positive height, matching
	/// UpperBarPosition.
	/// </summary>
	public float LowerBarPosition { get { return -lowerBarRect.anchoredPosition.y; } }
	/// <summary>
	/// The height given to scaleRect on the last layout pass; it stays 0 until Update first runs
	/// with a canvas.
	/// </summary>
	public float AspectRatioCanvasHeight { get { return aspectRatioCanvasHeight; } }

	public void ShowGoLeft()
	{
		// Show is skipped while the arrow is already showing, so repeated calls don't restart it.
		if (!arrowGoLeft.isShowing)
		{
			arrowGoLeft.Show();
		}
	}

	public void HideGoLeft()
	{
		HideGoLeft(false);
	}

	public void HideGoLeft(bool instant)
	{
		arrowGoLeft.Hide();
		// Setting the canvas group alpha to 0 after Hide makes the arrow invisible at once,
		// whatever animation Hide starts.
		if (instant) arrowGoLeft.canvasGroup.alpha = 0.0f;
	}

	public void ShowGoRight()
	{
		if (!arrowGoRight.isShowing)
		{
			arrowGoRight.Show();
		}
	}

	public void HideGoRight()
	{
		HideGoRight(false);
	}

	public void HideGoRight(bool instant)
	{
		arrowGoRight.Hide();
		if (instant) arrowGoRight.canvasGroup.alpha = 0.0f;
	}
}
