/*
 * Draws one enemy's, ally's or boss's health HUD. Init resets both bars and, for a boss, shows the
 * life backgrounds and schedules the pip pop-in. Update then reads Health, MaxHealth and Lives
 * each frame to slide the bars, toggle the extra-life bar, pips and ally background, and tint the
 * portrait. lastLife holds the previous frame's life count, so losing a life starts a refill
 * animation.
 */
using UnityEngine;
using System.Collections;
using Rewired;
using UnityEngine.UI;

public class EnemyHUDController : MonoBehaviour 
{
	public CanvasGroup canvasGroup;
	public RectTransform normalLifeBar;
	public RectTransform extraLifeBar;
	public Graphic profileSprite;
	public Graphic allyPortraitBackground;
	public Text nameText;
	public Transform backBar;

	public Graphic[] lifePips;
	public Graphic[] lifeBackgrounds;
	public Color deadColor = Color.red;
	public bool flipClippingFactor = true;

	public bool isBoss;
	public TimedSetComponentActive bossTimedComponent;

	[HideInInspector]
	public EnemyBrain brain; // get health and lives from this
	public Vitals vitals;

	public Sprite[] availableSprites; // select sprite via name

	public float barSpacing;

	[HideInInspector]
	public GameObject pooledPrefab;

	private float lastHealth;

	private float bossBarAnimationTime;

	private int lastLife;

	private bool isRefilling;

	void Start () 
	{
	}
	
	/// <summary>
	/// Call once brain or vitals is set, since the cached life count and the extra bar's visibility
	/// come from them; a local position of zero is a full bar.
	/// </summary>
	public void Init() 
	{
		lastHealth = Health;

		lastLife = Lives;

		isRefilling = false;

		if (extraLifeBar != null) {
			extraLifeBar.gameObject.SetActive(Lives > 1);
		}

		normalLifeBar.gameObject.SetActive(true);

		if (extraLifeBar != null) {
			extraLifeBar.transform.localPosition = Vector3.zero;
		}
		normalLifeBar.transform.localPosition = Vector3.zero;

		if (brain != null) {
			nameText.text = brain.displayName;
		}

		if (profileSprite != null) {
			profileSprite.color = (isBoss ? Color.gray : Color.white);
		}

		if (isBoss) {

			if (bossTimedComponent != null) {
				bossBarAnimationTime = bossTimedComponent.delay;
			}

			for (int i = 0; i < lifeBackgrounds.Length; i++) {
				lifeBackgrounds[i].gameObject.SetActive( i < Lives);
			}

			StartCoroutine(DelayedShowLifePips());
		}
	}

	/// <summary>
	/// After 0.55 s, pops in one pip per remaining life, up to the array length. Each pip is
	/// punched to 1.5x scale over 0.25 s, ignoring time scale, with 0.15 s between pips.
	/// </summary>
	IEnumerator DelayedShowLifePips()
	{
		yield return new WaitForSeconds(0.55f);

		for (int i = 0; i < lifePips.Length && i < Lives; i++) {

			lifePips[i].gameObject.SetActive(true);
			lifePips[i].transform.localScale = Vector3.one;

			LeanTween.scale(lifePips[i].gameObject, Vector3.one * 1.5f, 0.25f)
				.setIgnoreTimeScale(true)
					.setEase(LeanTweenType.punch);

			yield return new WaitForSeconds(0.15f);

		}
	}

	void OnSpawned()
	{

	}
	
	void Update () 
	{
		float health = Health;

		float pct = Mathf.Clamp01( health / MaxHealth);

		// Slides the bar by the lost fraction. With width 200, barSpacing 10 and
		// flipClippingFactor set, the span is 210, so pct 0.3 gives 0.7 * 210 = 147. The retracted
		// value below is the whole 210.
		float newClipping = Mathf.Lerp(0, (flipClippingFactor ? normalLifeBar.rect.width : -normalLifeBar.rect.width) + barSpacing, 1 - pct);
		float retractedClipping = Mathf.Lerp(0, (flipClippingFactor ? normalLifeBar.rect.width : -normalLifeBar.rect.width) + barSpacing, 1);

		if (isBoss) {
			// Counts down in unscaled time, so time scale does not stretch how long the boss bar
			// is held still.
			bossBarAnimationTime -= Time.unscaledDeltaTime;
		}

		Vector3 localPos = normalLifeBar.localPosition;

		if (extraLifeBar != null)
		{
			if (!isBoss || bossBarAnimationTime <= 0)
			{
				if (Lives > 1) 
				{
					if (!extraLifeBar.gameObject.activeSelf) {
						extraLifeBar.gameObject.SetActive(true);
					}

					localPos = extraLifeBar.localPosition;

					// A life was lost since last frame: snap the extra bar to empty, then refill
					// it toward the current health.
					if (!isRefilling && Lives < lastLife) {
						isRefilling = true;
						localPos.x = retractedClipping;
					}
					
					if (isRefilling) {

						// The rate grows from 1 when the bar is a full span away to 5 when it is
						// close, so the refill speeds up before it snaps into place within 0.01.
						localPos.x = Mathf.Lerp(localPos.x, newClipping, Mathf.Lerp(5, 1, Mathf.Abs((newClipping - localPos.x) / (newClipping - retractedClipping))) * TimeUtils.deltaTime);
						if (Mathf.Abs(localPos.x - newClipping) <= 0.01f) {
							localPos.x = newClipping;
							isRefilling = false;
						}
						extraLifeBar.transform.localPosition = localPos;

					} else {
						localPos.x = newClipping;
						extraLifeBar.transform.localPosition = localPos;
					}
				} 
				else 
				{
					if (extraLifeBar.gameObject.activeSelf) {
						extraLifeBar.gameObject.SetActive(false);
					}
				}
			}
		}

		// With more than one life, the extra bar shows health and the normal bar keeps its last
		// offset.
		if (Lives <= 1)
		{
			localPos.x = newClipping;
			normalLifeBar.transform.localPosition = localPos;
		}

		if (isBoss) {
			for (int i = 0; i < lifePips.Length; i++) {
				// Pips at or beyond the current life count are hidden, so lost lives drop their
				// pips.
				if (i >= Lives && lifePips[i].gameObject.activeSelf) {
					lifePips[i].gameObject.SetActive(false);
				} 
			}
		}

		if (allyPortraitBackground != null) {
			if (brain != null && brain.gameObject.CompareTag("Ally")) {
				if (!allyPortraitBackground.gameObject.activeSelf) {
					allyPortraitBackground.gameObject.SetActive(true);
				}
			} else if (brain == null || !brain.gameObject.CompareTag("Ally")) {
				if (allyPortraitBackground.gameObject.activeSelf) {
					allyPortraitBackground.gameObject.SetActive(false);
				}
			}
		}

		if (profileSprite != null) {
			// Once no lives remain, the portrait turns deadColor only when health is gone too.
			if (Lives <= 0) {
				profileSprite.color = (health > 0 ? Color.white : deadColor);
			}
		}

		lastHealth = health;
		lastLife = Lives;
	}

	public void SetProfileImage(string imageName)
	{
		// The first sprite whose name matches wins; a null or empty name, or no match, leaves the
		// portrait unchanged.
		if (profileSprite != null && !string.IsNullOrEmpty(imageName)) {
			for (int i = 0; i < availableSprites.Length; i++) {
				if (availableSprites[i].name == imageName) {
					(profileSprite as Image).overrideSprite = availableSprites[i];
					break;
				}
			}
		}
	}

	public float Health
	{
		get {
			return (brain == null ? (vitals == null ? 0 : vitals.Health) : brain.Vitals.Health);
		}
	}

	public float MaxHealth
	{
		get {
			// With neither brain nor vitals, max health is 100 and Health is 0, which draws an
			// empty bar; Lives then defaults to 1.
			return (brain == null ? (vitals == null ? 100 : vitals.maxHealth) : (brain.Vitals.maxHealth));
		}
	}

	public int Lives
	{
		get {
			return (brain == null ? (vitals == null ? 1 : vitals.Lives) : brain.Vitals.Lives);
		}
	}
}
