/*
 * Drives one player's in-game HUD from a Vitals and a HeroBrain. Each frame, Update slides the
 * life, shadow and rage bar sprites left in proportion to what is missing, recolours wolf icons,
 * toggles the rage-full visuals and rewrites the score when it changes. Init stores the vitals,
 * subscribes to lives changes and seeds the health trackers; Awake runs it with the
 * inspector-assigned vitals. After damage, the shadow bar waits shadowSyncCountdown seconds and
 * then drains toward current health. The continue and game-over overlays open with their alpha
 * held at zero for one frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUDController : MonoBehaviour
{
	/// <summary>
	/// Captures scoreText's font the first time this is read, and returns it whenever LanguageUtils
	/// has no override font set.
	/// </summary>
	protected Font ScoreOverrideFont
	{
		get
		{
			if (this.defaultScoreFont == null)
			{
				this.defaultScoreFont = this.scoreText.font;
			}
			if (LanguageUtils.FontOverride != null)
			{
				return LanguageUtils.FontOverride;
			}
			return this.defaultScoreFont;
		}
	}

	public PlayerCharacter CharacterType
	{
		get
		{
			return this.characterType;
		}
		// Hides every non-null profile image, then shows the one indexed by the enum value; a
		// value past the array's end leaves all of them hidden.
		set
		{
			this.characterType = value;
			for (int i = 0; i < this.profileImages.Length; i++)
			{
				if (this.profileImages[i] != null)
				{
					this.profileImages[i].gameObject.SetActive(false);
				}
			}
			if ((int)this.characterType < this.profileImages.Length)
			{
				this.profileImages[(int)this.characterType].gameObject.SetActive(true);
			}
		}
	}

	private void OnEnable()
	{
		this.TriggerTranslationUpdate();
	}

	/// <summary>
	/// Runs from OnEnable. The number is formatted by ToString("N0") because the argument is
	/// already a string; for example, 1234.6 rounds to 1235 and prints as "1,235" under a
	/// comma-grouping culture. The starting score of -1 shows as 0 through Mathf.Max.
	/// </summary>
	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(this.ScoreOverrideFont, new Text[]
		{
			this.scoreText
		});
		if (this.scoreText != null)
		{
			this.scoreText.text = string.Format("{0} <color=#bbb6A8>{1:N0}</color>", LanguageUtils.GetTranslation("MAIN_EXTRAS_LEADERBOARD_SCORE", "SCORE:"), Mathf.Max(0, Mathf.RoundToInt(this.currentScore)).ToString("N0"));
		}
	}

	public void Init(Vitals vitals)
	{
		this.playerVitals = vitals;
		// Starting lastRage at 100 makes the first Update redraw the rage bar whenever rage
		// differs from 100 and passes the free-rage check.
		this.lastRage = 100f;
		if (this.scoreText != null)
		{
			this.scoreText.text = string.Format("{0} <color=#bbb6A8>{1:N0}</color>", LanguageUtils.GetTranslation("MAIN_EXTRAS_LEADERBOARD_SCORE", "SCORE:"), Mathf.Max(0, Mathf.RoundToInt(this.currentScore)).ToString("N0"));
		}
		if (this.playerVitals != null)
		{
			this.lastPlayerHealth = this.playerVitals.Health;
			this.shadowPlayerHealth = this.lastPlayerHealth;
			Vector3 localPosition = this.lifeBarSprite.transform.localPosition;
			// Removing the handler before adding it keeps repeated Init calls, such as Awake
			// followed by an explicit call, from registering it twice.
			this.playerVitals.OnLivesChanged -= new Action<Vitals>(this.OnLivesChanged);
			this.playerVitals.OnLivesChanged += new Action<Vitals>(this.OnLivesChanged);
			// Called once right away so the icons match the current lives without waiting for a
			// change.
			this.OnLivesChanged(vitals);
		}
		else
		{
			// With no vitals, every life and wolf icon shows the inactive colour.
			for (int i = 0; i < this.livesSprites.Length; i++)
			{
				this.livesSprites[i].color = this.inactiveIconColor;
			}
			for (int j = 0; j < this.wolfSprites.Length; j++)
			{
				this.wolfSprites[j].color = this.inactiveIconColor;
			}
		}
	}

	public void ShowContinue(int continueCount)
	{
		if (this.continuePrompt.activeSelf)
		{
			Debug.LogWarning("Continue prompt already visible.");
			return;
		}
		// If the prompt is already visible, the guard above returns early, so the count is not
		// refreshed.
		this.continueCountText.text = continueCount.ToString() + "/3";
		this.continuePrompt.SetActive(true);
		CanvasGroup canvasGroup = this.continuePrompt.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		base.StartCoroutine(this.DelayedShowCanvasGroup(canvasGroup));
	}

	public void ShowGameOver()
	{
		if (this.gameOverPrompt.activeSelf)
		{
			Debug.LogWarning("Game over prompt already visible.");
			return;
		}
		this.gameOverPrompt.SetActive(true);
		// The life-steal option is set from canStealLives when the prompt opens, and Update keeps
		// it in step while the prompt stays open.
		this.allowLifeStealParent.SetActive(this.canStealLives);
		CanvasGroup canvasGroup = this.gameOverPrompt.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		base.StartCoroutine(this.DelayedShowCanvasGroup(canvasGroup));
	}

	public void HideGameOver()
	{
		if (this.gameOverPrompt.activeSelf)
		{
			CanvasGroup canvasGroup = this.gameOverPrompt.GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0f;
			this.gameOverPrompt.SetActive(false);
		}
	}

	/// <summary>
	/// Keeps the group invisible during the frame in which its object was activated, then makes it
	/// fully opaque on the next frame.
	/// </summary>
	private IEnumerator DelayedShowCanvasGroup(CanvasGroup canvasGroup)
	{
		yield return null;
		canvasGroup.alpha = 1f;
		yield break;
	}

	/// <summary>
	/// Re-enables every icon in the inactive colour, then colours the first Lives of them; lives
	/// beyond the array are ignored. With Lives 2 and three icons, two are lit and one is inactive.
	/// </summary>
	private void OnLivesChanged(Vitals vitals)
	{
		for (int i = 0; i < this.livesSprites.Length; i++)
		{
			this.livesSprites[i].gameObject.SetActive(true);
			this.livesSprites[i].color = this.inactiveIconColor;
		}
		for (int j = 0; j < vitals.Lives; j++)
		{
			if (j < this.livesSprites.Length)
			{
				this.livesSprites[j].color = this.lifeIconColor;
			}
		}
	}

	private void Awake()
	{
		this.Init(this.playerVitals);
	}

	private void Update()
	{
		// Nothing updates until a Vitals is assigned.
		if (this.playerVitals == null)
		{
			return;
		}
		float health = this.playerVitals.Health;
		float fill = Mathf.Clamp01(health / this.playerVitals.maxHealth);
		// Health 30 of 100 gives fill 0.3; with a 200-wide bar, x = Lerp(-200, 0, 0.3) = -140, so
		// the bar slides left by 70% of its width.
		float x = Mathf.Lerp(-this.lifeBarSprite.rect.width, 0f, fill);
		Vector3 localPosition = this.lifeBarSprite.transform.localPosition;
		localPosition.x = x;
		this.lifeBarSprite.transform.localPosition = localPosition;
		// On healing, the shadow snaps to the new health and its countdown is cleared.
		if (health > this.lastPlayerHealth)
		{
			localPosition.x = x;
			this.shadowBarSprite.transform.localPosition = localPosition;
			this.shadowPlayerHealth = health;
			this.shadowSyncTime = 0f;
		}
		else if (health < this.lastPlayerHealth)
		{
			// A drop of at least largeHealthFlashThreshold cancels any running flash and fades
			// lifeBarGraphic from the flash colour to transparent over 0.15 s after 0.066 s. The
			// optional shake vector points along -x, because rotating right by 180° about z gives
			// left.
			if (this.lastPlayerHealth - health >= this.largeHealthFlashThreshold)
			{
				this.lifeBarGraphic.transform.localPosition = this.lifeBarSprite.localPosition;
				LeanTween.cancel(base.gameObject, this.healthFlashTweenId, false);
				Color to = this.largeHealthFlashColor;
				to.a = 0f;
				this.healthFlashTweenId = LeanTween.value(base.gameObject, delegate(Color val)
				{
					this.lifeBarGraphic.color = val;
				}, this.largeHealthFlashColor, to, 0.15f).setDelay(0.066f).uniqueId;
				if (this.largeHealthFlashShake > 0f)
				{
					Vector3 v = Quaternion.Euler(0f, 0f, 180f) * Vector3.right * this.largeHealthFlashShake;
					ShakeEffect.Shake(base.gameObject, v, 12f, 0.2f, 0f, ShakeEffect.ShakeTarget.Position);
				}
			}
			// The shadow is pinned to the pre-hit health only when it is not already waiting, and
			// every hit restarts the wait. With the default 1 s, a hit from 100 to 80 holds the
			// shadow at 100 for a second before it drains.
			if (this.shadowSyncTime <= 0f)
			{
				this.shadowPlayerHealth = this.lastPlayerHealth;
				fill = Mathf.Clamp01(this.shadowPlayerHealth / this.playerVitals.maxHealth);
				x = Mathf.Lerp(-this.shadowBarSprite.rect.width, 0f, fill);
				localPosition.x = x;
				this.shadowBarSprite.transform.localPosition = localPosition;
			}
			this.shadowSyncTime = this.shadowSyncCountdown;
		}
		// This is stored before the drain check so that next frame's comparison uses this frame's
		// health.
		this.lastPlayerHealth = health;
		if (this.shadowPlayerHealth > health)
		{
			// The countdown runs only while the shadow is above health; once it reaches zero or
			// less, the shadow drains on every frame.
			this.shadowSyncTime -= Time.deltaTime;
			if (this.shadowSyncTime <= 0f)
			{
				// drainStep is negative; shadowSyncSpeed is the most negative step allowed per frame,
				// so the step is capped at that and the shadow may drop below health, after which
				// draining stops.
				float drainStep = health - this.shadowPlayerHealth;
				if (drainStep < this.shadowSyncSpeed)
				{
					drainStep = this.shadowSyncSpeed;
				}
				// With the default -1, a shadow at 100 and health at 80 give a step of -20, which
				// is capped to -1, so the shadow becomes 99 and reaches 80 after 20 frames.
				this.shadowPlayerHealth += drainStep;
				fill = Mathf.Clamp01(this.shadowPlayerHealth / this.playerVitals.maxHealth);
				x = Mathf.Lerp(-this.lifeBarSprite.rect.width, 0f, fill);
				localPosition.x = x;
				this.shadowBarSprite.transform.localPosition = localPosition;
			}
		}
		// Rises in rage always redraw the bar. Drops redraw only when the brain is not in
		// FreeRageMode; otherwise the bar and lastRage keep their last values.
		if (this.playerVitals.Rage != this.lastRage && (this.playerVitals.Rage > this.lastRage || !this.brain.FreeRageMode))
		{
			if (this.playerVitals.Rage - this.lastRage >= this.largeRageFlashThreshold)
			{
				this.rageBarGraphic.transform.localPosition = this.rageBarSprite.localPosition;
				LeanTween.cancel(base.gameObject, this.rageFlashTweenId, false);
				Color rageTo = this.largeRageFlashColor;
				rageTo.a = 0f;
				this.rageFlashTweenId = LeanTween.value(base.gameObject, delegate(Color val)
				{
					this.rageBarGraphic.color = val;
				}, this.largeRageFlashColor, rageTo, 0.15f).setDelay(0.066f).uniqueId;
			}
			fill = Mathf.Clamp01(this.playerVitals.Rage / this.playerVitals.maxRage);
			// minRageX raises the empty end: with width 200 and minRageX 20, zero rage puts the
			// bar at -180 instead of -200.
			x = Mathf.Lerp(-this.rageBarSprite.rect.width + this.minRageX, 0f, fill);
			localPosition = this.rageBarSprite.transform.localPosition;
			localPosition.x = x;
			this.rageBarSprite.transform.localPosition = localPosition;
			this.lastRage = this.playerVitals.Rage;
		}
		// The rage-full object is toggled only when its state differs from IsRageFilled.
		if (this.playerVitals.IsRageFilled && this.rageFullObject != null && !this.rageFullObject.activeSelf)
		{
			this.rageFullObject.SetActive(true);
		}
		else if (!this.playerVitals.IsRageFilled && this.rageFullObject != null && this.rageFullObject.activeSelf)
		{
			this.rageFullObject.SetActive(false);
		}
		if (this.playerVitals.IsRageFilled)
		{
			if (this.rageFullPrompt != null)
			{
				if (!this.rageFullPrompt.activeSelf)
				{
					this.rageFullPrompt.SetActive(true);
				}
				else
				{
					// While the prompt is visible, it punch-scales to 1.1 every 0.65 s.
					this.rageFillTime += Time.deltaTime;
					if (this.rageFillTime >= 0.65f)
					{
						this.rageFillTime = 0f;
						LeanTween.scale(this.rageFullPrompt, Vector3.one * 1.1f, 0.25f).setEase(LeanTweenType.punch);
					}
				}
			}
			// A full rage bar swaps the profile background from normal to rage, and a non-full bar
			// swaps it back.
			if (this.profileBackgroundNormal.gameObject.activeSelf)
			{
				this.profileBackgroundNormal.gameObject.SetActive(false);
			}
			if (!this.profileBackgroundRage.gameObject.activeSelf)
			{
				this.profileBackgroundRage.gameObject.SetActive(true);
			}
		}
		else if (!this.playerVitals.IsRageFilled)
		{
			if (this.rageFullPrompt != null && this.rageFullPrompt.activeSelf)
			{
				this.rageFullPrompt.SetActive(false);
			}
			if (!this.profileBackgroundNormal.gameObject.activeSelf)
			{
				this.profileBackgroundNormal.gameObject.SetActive(true);
			}
			if (this.profileBackgroundRage.gameObject.activeSelf)
			{
				this.profileBackgroundRage.gameObject.SetActive(false);
			}
		}
		if (this.brain != null)
		{
			// The first wolfCount icons get the wolf colour and the rest get the inactive colour.
			for (int i = 0; i < this.wolfSprites.Length; i++)
			{
				if (i >= this.brain.wolfCount)
				{
					this.wolfSprites[i].color = this.inactiveIconColor;
				}
				else if (i < this.brain.wolfCount)
				{
					this.wolfSprites[i].color = this.wolfIconColor;
				}
			}
		}
		// Once this copies a non-negative score from the brain, HasSpawnedPlayer reports true.
		if (this.currentScore != this.brain.Stats.CurrentScore)
		{
			this.currentScore = this.brain.Stats.CurrentScore;
			this.scoreText.text = string.Format("{0} <color=#bbb6A8>{1:N0}</color>", LanguageUtils.GetTranslation("MAIN_EXTRAS_LEADERBOARD_SCORE", "SCORE:"), Mathf.Max(0, Mathf.RoundToInt(this.currentScore)).ToString("N0"));
		}
		if (this.gameOverPrompt != null && this.gameOverPrompt.activeSelf && this.canStealLives != this.allowLifeStealParent.activeSelf)
		{
			this.allowLifeStealParent.SetActive(this.canStealLives);
		}
	}

	/// <summary>
	/// Hides the rage prompt and parks the rage bar at x 0, the full position. Recording lastRage
	/// keeps that position until rage changes. The life and shadow bars snap to current health,
	/// maxHealth is recorded for GetMaxHealth, and pending flash tweens are cancelled.
	/// </summary>
	public void OnDespawn()
	{
		if (this.rageFullPrompt != null && this.rageFullPrompt.activeSelf)
		{
			this.rageFullPrompt.SetActive(false);
		}
		Vector3 localPosition = this.rageBarSprite.transform.localPosition;
		localPosition.x = 0f;
		this.rageBarSprite.transform.localPosition = localPosition;
		this.lastRage = this.playerVitals.Rage;
		localPosition = this.lifeBarSprite.transform.localPosition;
		float fill = Mathf.Clamp01(this.playerVitals.Health / this.playerVitals.maxHealth);
		float x = Mathf.Lerp(-this.lifeBarSprite.rect.width, 0f, fill);
		this.maxPlayerHealth = this.playerVitals.maxHealth;
		localPosition.x = x;
		this.shadowBarSprite.transform.localPosition = localPosition;
		this.lifeBarSprite.transform.localPosition = localPosition;
		LeanTween.cancel(base.gameObject, this.rageFlashTweenId, false);
		LeanTween.cancel(base.gameObject, this.healthFlashTweenId, false);
	}

	public float GetLastHealth()
	{
		return this.lastPlayerHealth;
	}

	/// <summary>
	/// Returns the value recorded at the last OnDespawn, or 0 before any despawn.
	/// </summary>
	public float GetMaxHealth()
	{
		return this.maxPlayerHealth;
	}

	public bool HasSpawnedPlayer()
	{
		return this.currentScore >= 0f;
	}

	public int GetScore()
	{
		return Mathf.RoundToInt(this.currentScore);
	}

	public RectTransform lifeBarSprite;

	public RectTransform shadowBarSprite;

	public RectTransform rageBarSprite;

	public Graphic profileBackgroundNormal;

	public Graphic profileBackgroundRage;

	public Graphic lifeBarGraphic;

	public Graphic rageBarGraphic;

	public Graphic[] livesSprites;

	public Graphic[] wolfSprites;

	public Graphic[] profileImages;

	public GameObject spawnButtonPrompt;

	public GameObject rageFullObject;

	public GameObject rageFullPrompt;

	public GameObject continuePrompt;

	public GameObject gameOverPrompt;

	public GameObject allowLifeStealParent;

	public Text scoreText;

	public Text continueCountText;

	public ButtonFlash continueYesFlash;

	public ButtonFlash continueNoFlash;

	public float minLifeX;

	public float minRageX;

	public Color inactiveIconColor = Color.white;

	public Color lifeIconColor = Color.white;

	public Color wolfIconColor = Color.white;

	/// <summary>
	/// Seconds the shadow bar waits after the latest hit before draining.
	/// </summary>
	public float shadowSyncCountdown = 1f;

	/// <summary>
	/// A negative value: the largest drop in shadow health allowed per frame.
	/// </summary>
	public float shadowSyncSpeed = -1f;

	public float largeHealthFlashThreshold = 8f;

	public Color largeHealthFlashColor = Color.white;

	public float largeHealthFlashShake;

	public float largeRageFlashThreshold = 8f;

	public Color largeRageFlashColor = Color.white;

	public Vector3 shakeDamage = Vector3.one;

	public Vitals playerVitals;

	public HeroBrain brain;

	public bool canStealLives;

	private PlayerCharacter characterType;

	/// <summary>
	/// -1 marks "no score yet" for HasSpawnedPlayer, and it also forces the first score refresh.
	/// </summary>
	private float currentScore = -1f;

	private float lastPlayerHealth;

	private float maxPlayerHealth;

	private float shadowPlayerHealth;

	/// <summary>
	/// Remaining wait before the shadow drains; zero or less means draining is allowed.
	/// </summary>
	private float shadowSyncTime;

	private float lastRage;

	private float rageFillTime;

	/// <summary>
	/// -1 means no flash tween has been started yet.
	/// </summary>
	private int healthFlashTweenId = -1;

	private int rageFlashTweenId = -1;

	private Font defaultScoreFont;
}
