/*
 * Shows one hero's hit and kill combos on the HUD by polling, in Update, the HeroBrain passed to
 * SetHeroBrain. When HitComboCount changes it redraws the hit number and the threshold-material
 * glow; when KillComboCount changes it plays a skull animation and a blood splat. Crossing a
 * streak milestone starts ShowNewZinger, which slides in a label with a bonus score and plays a
 * voice line, while a hit combo dropping to zero calls ClearHitCount to fade the counter out. All
 * visual timing runs on LeanTween, keyed to particular GameObjects so each group of tweens can be
 * cancelled separately. The zinger cooldown times are static, so every counter shares them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class HitStreakCounter : MonoBehaviour
{
	/// <summary>
	/// Wraps a frame array so skullSprites can be a serialized list of animations; the indexer and
	/// Length pass straight through to sprites.
	/// </summary>
	[Serializable]
	public class SpriteAnimSet
	{
		#region ================== PUBLIC ====================
		
		public Sprite[] sprites;

		public Sprite this[int i]
		{
			get { return sprites[i]; }
			set { sprites[i] = value; }
		}

		public int Length { get { return sprites.Length; } }
		
		#endregion
	}

	/// <summary>
	/// Pairs a splat image with its own material copy, made in Awake, so each splat's _Strength and
	/// _Color animate independently.
	/// </summary>
	[Serializable]
	public class BloodSplatSet
	{
		public Image image;
		[HideInInspector]
		public Material material;
	}

	private HeroBrain heroBrain;

	public Color hitZingerTextColor = Color.white;
	public Color killZingerTextColor = Color.white;

	/// <summary>
	/// Round-robin position in bloodSplats; UpdateKillCount advances it before each use.
	/// </summary>
	private int bloodSplatIndex = 0;

	public BloodSplatSet[] bloodSplats;

	public Graphic[] matsToInstance;
	public Text txtHitCount;
	public Text txtHitCountFlash;
	public Text txtKillCount;
	public Text txtKillCountFlash;
	public Text killCountLabel;

	public CanvasGroup parentCanvas;

	public RectTransform zingerMoveTarget;
	public Text zingerText;
	public Text zingerTextFlash;

	public Text zingerBonusText;
	public CanvasGroup zingerBonusCanvas;
	
	public bool isRight;
	
	public float milestoneSoundVolume = 0.5f;

	public CanvasGroup masterCanvasGroup;
	
	/// <summary>
	/// hitCount and killCount mirror the HeroBrain values last seen. The last* copies hold the
	/// counts from the previous milestone check, so a milestone fires only on the update that
	/// crosses it.
	/// </summary>
	private int hitCount = 0;
	private int lastHitCount = 0;
	private int killCount = 0;
	private int lastKillCount = 0;
	
	public float flashTime = 0.05f;
	public float txtScaleTime = 0.15f;

	public GameObject splatPunchScale;
	public float splatThreshTime = 0.1f;
	public float splatFadeTime = 1.0f;
	public Color splatColor = Color.red;

	public List<Graphic> threshMats;

	public List<SpriteAnimSet> skullSprites;

	public Image skullSprite;
	public GameObject[] killCountObjects;

	private bool isKillCountVisible = false;
	
	public void SetHeroBrain(HeroBrain brain)
	{
		if (heroBrain != null)
		{
			heroBrain.OnHitComboReset -= OnHitComboReset;
		}
		heroBrain = brain;
	}

	private void Awake()
	{
		// Each splat and threshold graphic gets a new Material built from its current one, so
		// animating _Strength here leaves the shared asset and other counters untouched.
		foreach (var splat in bloodSplats)
		{
			splat.material = new Material(splat.image.material);
			splat.image.material = splat.material;
			splat.material.SetFloat("_Strength", 0.0f);
			splat.image.gameObject.SetActive(false);
		}

		foreach (var mat in threshMats)
		{
			mat.material = new Material(mat.material);
			mat.material.SetFloat("_Strength", 0.0f);
		}
	}
	
	public void OnEnable() 
	{
		// The counter starts invisible, so the first UpdateHitCount sees alpha 0 and flashes as it
		// appears.
		masterCanvasGroup.alpha = 0.0f;

		foreach (var obj in killCountObjects)
		{
			obj.SetActive(false);
		}
		isKillCountVisible = false;
	}

	void Update()
	{
		if (heroBrain != null && heroBrain.Stats != null)
		{
			if (heroBrain.HitComboCount != hitCount)
			{
				// A reset to zero fades the counter through ClearHitCount, and lastHitCount
				// returns to 0 so milestones can fire again in the next streak.
				if (heroBrain.HitComboCount == 0)
				{
					ClearHitCount();
					lastHitCount = 0;
				}
				hitCount = heroBrain.HitComboCount;
				
				if (hitCount != 0)
				{
					UpdateHitCount();

					//Check zinger milestones
					if (Time.realtimeSinceStartup - lastHitZingerTime > 0.1f &&
					    Time.realtimeSinceStartup - lastKillZingerTime > 0.1f &&
					    (VoiceOverPlayer.Instance == null || !VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.KillZinger)))
					{
						// Hit zingers wait until both cooldowns have lapsed and no kill voice line
						// is playing. The cooldown times are set 1.55 s ahead and the guard adds
						// 0.1 s, so a new zinger is blocked for 1.65 s. That covers
						// ShowNewZinger's 0.1 s delay, 1.25 s hold and 0.2 s exit.
						bool zingered = false;
						string label = string.Empty;
						string soundName = string.Empty;

						// The checks run from highest to lowest against lastHitCount, so a jump
						// across several thresholds fires only the highest one crossed. From 200
						// on, both counts are reduced into 1..100 and the zinger fires when the
						// reduced value reaches 100: going from 299 to 300 reduces 99 to 100 and
						// fires, and 199 to 200 fires the same way.
						if (hitCount >= 200)
						{
							int modHitCount = hitCount;
							int lastModHitCount = lastHitCount;
							while (modHitCount > 100)
							{
								modHitCount -= 100;
							}
							while (lastModHitCount > 100)
							{
								lastModHitCount -= 100;
							}
							if (lastModHitCount < 100 && modHitCount >= 100)
							{
								zingered = true;
								label = "Beyond Godlike";
								soundName = "hitstreak/hitstreak_100";
							}
						}
						else if (hitCount >= 100 && lastHitCount < 100)
						{
							zingered = true;
							label = "Godlike";
							soundName = "hitstreak/hitstreak_100";
						}
						else if (hitCount >= 75 && lastHitCount < 75)
						{
							zingered = true;
							label = "Slice & Dice";
							soundName = "hitstreak/hitstreak_100";
						}
						else if (hitCount >= 50 && lastHitCount < 50)
						{
							zingered = true;
							label = "Savage";
							soundName = "hitstreak/hitstreak_50";
						}
						else if (hitCount >= 40 && lastHitCount < 40)
						{
							zingered = true;
							label = "Horrific";
							soundName = "hitstreak/hitstreak_20";
						}
						else if (hitCount >= 30 && lastHitCount < 30)
						{
							zingered = true;
							label = "Disgusting";
							soundName = "hitstreak/hitstreak_20";
						}
						else if (hitCount >= 20 && lastHitCount < 20)
						{
							zingered = true;
							label = "Unstoppable";
							soundName = "hitstreak/hitstreak_10";
						}
						else if (hitCount >= 10 && lastHitCount < 10)
						{
							zingered = true;
							label = "Dominating";
							soundName = "hitstreak/hitstreak_10";
						}

						if (zingered)
						{
							if (zingerCoroutine != null) StopCoroutine(zingerCoroutine);

							if (VoiceOverPlayer.Instance != null)
							{
								VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.HitZinger);
							}

							// The field is static, so this also holds off the other counters'
							// zingers for the same window.
							lastHitZingerTime = Time.realtimeSinceStartup + (1.35f + .2f);
							zingerCoroutine = StartCoroutine(ShowNewZinger(label, hitZingerTextColor, soundName, 
							                                               GlobalUtils.GetHitStreakBonus(hitCount), VoiceOverChannelType.HitZinger));
						}
					}
					
					lastHitCount = hitCount;
				}
			}
			
			if (heroBrain.KillComboCount != killCount)
			{
				killCount = heroBrain.KillComboCount;

				if (killCount != 0)
				{
					UpdateKillCount();
					
					//Check zinger milestones
					if (Time.realtimeSinceStartup - lastKillZingerTime > 0.1f)
					{
						bool zingered = false;
						string label = string.Empty;
						string soundName = string.Empty;
						// killCounter is the value passed to GetKillStreakBonus; the milestone
						// branches below may replace it with a multiple of 5.
						int killCounter = killCount;
						
						// From 10 kills on, each count maps to the largest multiple of 5 strictly
						// below it (10 to 5, 11 to 10, 16 to 15). A zinger fires when that value
						// for killCount exceeds the one for lastKillCount; for example, going from
						// 10 to 11 moves from 5 to 10 and fires with killCounter 10.
						if (killCount >= 10)
						{
							int lastLastKillCount = 0;
							
							while (lastLastKillCount + 5 < killCount)
							{
								lastLastKillCount += 5;
							}
							
							int lastLastLastKillCount = 0;
							
							while (lastLastLastKillCount + 5 < lastKillCount)
							{
								lastLastLastKillCount += 5;
							}
							
							if (lastLastLastKillCount < lastLastKillCount)
							{
								zingered = true;
								label = "Mass Murderer";
								soundName = "killstreak/killstreak_4";
								killCounter = lastLastKillCount;
							}
						}
						else if (killCount >= 5 && lastKillCount < 5)
						{
							// Uses the same rounding as the branch above, so a jump to 6 kills
							// passes killCounter 5.
							int lastLastKillCount = 0;
							
							while (lastLastKillCount + 5 < killCount)
							{
								lastLastKillCount += 5;
							}
							killCounter = lastLastKillCount;
							zingered = true;
							label = "Massacre";
							soundName = "killstreak/killstreak_4";
						}
						else if (killCount >= 4 && lastKillCount < 4)
						{
							zingered = true;
							label = "Rampage";
							soundName = "killstreak/killstreak_3";
						}
						else if (killCount >= 3 && lastKillCount < 3)
						{
							zingered = true;
							label = "Triple Kill";
							soundName = "killstreak/killstreak_2";
						}
						else if (killCount >= 2 && lastKillCount < 2)
						{
							zingered = true;
							label = "Deadly";
							soundName = "killstreak/killstreak_1";
						}
						
						if (zingered)
						{
							// A kill zinger cuts off any hit voice line as well as an earlier kill
							// one, and stops the running zinger coroutine so the new label
							// replaces it.
							if (zingerCoroutine != null) StopCoroutine(zingerCoroutine);

							if (VoiceOverPlayer.Instance != null)
							{
								VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.HitZinger);
								VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.KillZinger);
							}

							lastKillZingerTime = Time.realtimeSinceStartup + (1.35f + .2f);
							zingerCoroutine = StartCoroutine(ShowNewZinger(label, killZingerTextColor, soundName, 
							                                               GlobalUtils.GetKillStreakBonus(killCounter), VoiceOverChannelType.KillZinger));
						}
					}
					
					lastKillCount = killCount;
				}
			}
		}
	}

	private void UpdateHitCount()
	{
		// The counter flashes only on the first hit or after it has faded out; later hits just
		// update the number.
		bool doFlash = hitCount == 1 || masterCanvasGroup.alpha <= 0.0f;
		
		masterCanvasGroup.alpha = 1.0f;
		
		txtHitCount.text = hitCount.ToString();
		txtHitCountFlash.text = hitCount.ToString();
		
		txtHitCountFlash.SetAlpha(doFlash ? 1.0f : 0.0f);
		
		// Every hit tween, including the glow decay started in setOnComplete, is keyed to
		// txtHitCount, so this cancel clears the previous hit's tweens before new ones start.
		LeanTween.cancel(txtHitCount.gameObject);
		if (doFlash)
		{
			LeanTween.value(txtHitCount.gameObject, (float val) => {
				splatPunchScale.transform.localScale = new Vector3(val, val, 1.0f); }, 1.1f, 1.0f, 0.1f);
			
			LeanTween.value(txtHitCount.gameObject, (float val) => { txtHitCountFlash.SetAlpha(val); }, 1.0f, 0.0f, 0.05f);
			
			LeanTween.value(txtHitCount.gameObject, (float val) => { txtHitCount.transform.localScale = new Vector3(val, val, 1); },
			                1.45f, 1.0f, txtScaleTime).setEase(LeanTweenType.easeOutQuad);
		}
		
		// The glow rises from its current strength, capped at 0.75, to 1 over (1 - start) / 10
		// seconds: 0.1 s from 0, or 0.025 s from 0.75. It then decays to 0.5 over comboResetTime,
		// or over 6 s with no hero.
		var currentThreshVal = Mathf.Min(threshMats[0].material.GetFloat("_Strength"), 0.75f);
		LeanTween.value(txtHitCount.gameObject, (float val) => {
			for (int i = 0; i < threshMats.Count; i++)
			{
				threshMats[i].material.SetFloat("_Strength", val);
			}
		}, currentThreshVal, 1.0f, (1.0f - currentThreshVal) / 10.0f).setOnComplete(() => {
			LeanTween.value(txtHitCount.gameObject, (float val) => {
				for (int i = 0; i < threshMats.Count; i++)
				{
					threshMats[i].material.SetFloat("_Strength", val);
				}
			}, 1.0f, 0.5f, heroBrain == null ? 6.0f : heroBrain.comboResetTime);
		});
	}
	
	private void UpdateKillCount()
	{
		isKillCountVisible = true;
		for (int i = 0; i < killCountObjects.Length; i++)
		{
			killCountObjects[i].SetActive(true);
		}

		// Picks one skull animation at random and plays its frames at 30 per second, so 15 frames
		// last 0.5 s; the skull then fades over 1 s.
		int skullSpriteIndex = UnityEngine.Random.Range(0, skullSprites.Count);

		skullSprite.SetAlpha(1.0f);

		txtKillCount.text = killCount.ToString();
		txtKillCountFlash.text = killCount.ToString();

		LeanTween.cancel(skullSprite.gameObject);
		LeanTween.value(skullSprite.gameObject, (float val) => {
			// Flooring the lerped index means the last frame appears only when val reaches 1.
			skullSprite.overrideSprite = skullSprites[skullSpriteIndex][Mathf.FloorToInt(Mathf.Lerp(0, skullSprites[skullSpriteIndex].Length - 1, val))];
		}, 0.0f, 1.0f, skullSprites[skullSpriteIndex].Length / 30.0f).setOnComplete(() =>
		{
			LeanTween.value(skullSprite.gameObject, (float val) => {
				skullSprite.SetAlpha(val);
			},
			1.0f, 0.0f, 1.0f);
		});


		// The index advances before use, so with 3 splats the kills use 1, 2, 0 and so on.
		// bloodSplats needs at least one entry, or the modulo divides by zero.
		bloodSplatIndex++;
		bloodSplatIndex %= bloodSplats.Length;

		// Copied into a local so the closures keep this kill's splat after bloodSplatIndex moves
		// on.
		var currSplatIndex = bloodSplatIndex;
		LeanTween.cancel(bloodSplats[currSplatIndex].image.gameObject);
		bloodSplats[currSplatIndex].image.gameObject.SetActive(true);
		bloodSplats[currSplatIndex].material.SetColor("_Color", splatColor);
		bloodSplats[currSplatIndex].material.SetFloat("_Strength", 0.0f);

		LeanTween.cancel(txtKillCount.gameObject);
		LeanTween.value(bloodSplats[currSplatIndex].image.gameObject, (float val) => {
			bloodSplats[currSplatIndex].material.SetFloat("_Strength", val);
		}, 0.0f, 1.0f, splatThreshTime).setOnComplete(() =>
		{
			// The splat's tweens are keyed to its image, so the LeanTween.cancel on txtKillCount
			// or the skull in the next kill does not stop them, and the splat still turns off.
			LeanTween.value(bloodSplats[currSplatIndex].image.gameObject, (float val) => {
				bloodSplats[currSplatIndex].material.SetColor("_Color", Color.Lerp(splatColor, new Color(splatColor.r, splatColor.g, splatColor.b, 0.0f), val));
			}, 0.0f, 1.0f, splatFadeTime).setOnComplete(() =>
			{
				bloodSplats[currSplatIndex].image.gameObject.SetActive(false);
			});
		});

		// The flash text fades out over 0.05 s while the kill label shifts from white to red.
		LeanTween.value(txtKillCount.gameObject, (float val) => {
			txtKillCountFlash.SetAlpha(val);
			killCountLabel.color = Color.Lerp(Color.red, Color.white, val);
		}, 1.0f, 0.0f, 0.05f);
		
		LeanTween.value(txtKillCount.gameObject, (float val) => { txtKillCount.transform.localScale = new Vector3(val, val, 1); }, 1.45f, 1.0f, txtScaleTime).setEase(LeanTweenType.easeOutQuad);
	}
	
	public void ClearHitCount()
	{
		// The fade tweens are keyed to this.gameObject, so cancelling txtHitCount stops the hit
		// glow tweens without touching the fade started here.
		LeanTween.cancel(this.gameObject);
		LeanTween.cancel(txtHitCount.gameObject);

		float currThreshVal = hitCount;
		
		LeanTween.value(this.gameObject, (float val) => {
			for (int i = 0; i < threshMats.Count; i++)
			{
				// Taking the minimum keeps the glow from rising during the fade; each material
				// only drops as val falls from 1 to 0 over 0.3 s.
				threshMats[i].material.SetFloat("_Strength",
				                                Mathf.Min(val, threshMats[i].material.GetFloat("_Strength")));
			}
			masterCanvasGroup.alpha = val;
		}, 1.0f, 0.0f, 0.3f);

		for (int i = 0; i < killCountObjects.Length; i++)
		{
			killCountObjects[i].SetActive(false);
		}

		// Zeroing both counts means any nonzero hero count seen next differs from them and redraws
		// the counter.
		hitCount = 0;
		killCount = 0;
	}

	public void CancelHitCountTweens()
	{
		// Stops this object's iTween animations and the hit and kill text tweens; the LeanTween
		// fade keyed to this object by ClearHitCount keeps running.
		iTween.Stop(this.gameObject);
		LeanTween.cancel(txtHitCount.gameObject);
		LeanTween.cancel(txtKillCount.gameObject);
	}
	
	private void OnHitComboReset()
	{
		ClearHitCount();
	}

	/// <summary>
	/// These fields are static, so one counter's zinger delays every other counter's until the
	/// stored time passes.
	/// </summary>
	private static float lastHitZingerTime = 0.0f;
	private static float lastKillZingerTime = 0.0f;
	private Coroutine zingerCoroutine;

	private IEnumerator ShowNewZinger(string label, Color color, string audioName, int bonusScore, VoiceOverChannelType voiceChannel)
	{
		// The label waits this long after the trigger, which the 1.55 s cooldown offset already
		// includes.
		const float zingerDelay = 0.1f;
		
		yield return new WaitForSeconds(zingerDelay);
		
		zingerMoveTarget.gameObject.SetActive(true);
		zingerText.text = label;
		zingerTextFlash.text = label;
		// Each run resets the label to the left start, hides the flash and the bonus, and then
		// applies the new text and color.
		zingerMoveTarget.anchoredPosition = new Vector2(-200.0f, 0.0f);
		zingerTextFlash.SetAlpha(0.0f);
		zingerText.SetAlpha(1.0f);
		zingerText.color = color;
		zingerBonusCanvas.alpha = 0.0f;
		zingerBonusText.text = ("+" + bonusScore);
		
		if (VoiceOverPlayer.Instance != null)
		{
			VoiceOverPlayer.Instance.StartCoroutine(
				VoiceOverPlayer.Instance.PlayAsync(audioName, voiceChannel, 
				milestoneSoundVolume * GlobalVariables.sfxVolume, true, true, null));
		}
		LeanTween.cancel(zingerText.gameObject);
		LeanTween.value(zingerText.gameObject, (float val) => { var targetPos = zingerMoveTarget.anchoredPosition; targetPos.x = val; zingerMoveTarget.anchoredPosition = targetPos; }, -200.0f, 450.0f, 0.25f).setEase (LeanTweenType.easeOutBounce);
		LeanTween.value(zingerText.gameObject, (float val) => { zingerTextFlash.SetAlpha(val); }, 1.0f, 0.0f, 0.025f).setDelay(0.11f);
		LeanTween.value(zingerText.gameObject, (float val) => { zingerTextFlash.SetAlpha(val); }, 1.0f, 0.0f, 0.025f).setDelay(0.18f);
		LeanTween.value(zingerText.gameObject, (float val) => { zingerBonusCanvas.alpha = val; }, 0.0f, 1.0f, 0.05f).setDelay(0.2f);
		// The bonus pops from 1.45 to 1 scale, with X negated on the right-hand counter.
		LeanTween.value(zingerText.gameObject, (float val) => { zingerBonusText.transform.localScale = new Vector3(isRight ? -val : val, val, 1.0f); }, 1.45f, 1.0f, txtScaleTime).setDelay(0.2f);
		
		// Holds the label at X 450 before it slides out to 550 and fades over 0.2 s, ending about
		// 1.55 s after the trigger.
		yield return new WaitForSeconds(1.25f);
		
		LeanTween.value(zingerText.gameObject, (float val) => { var targetPos = zingerMoveTarget.anchoredPosition; targetPos.x = val; zingerMoveTarget.anchoredPosition = targetPos; }, 450.0f, 550.0f, 0.2f).setEase(LeanTweenType.easeInQuad);
		LeanTween.value(zingerText.gameObject, (float val) => { zingerText.SetAlpha(val); }, 1.0f, 0.0f, 0.2f);
		LeanTween.value(zingerText.gameObject, (float val) => { zingerBonusCanvas.alpha = val; }, 1.0f, 0.0f, 0.2f);
	}
}
