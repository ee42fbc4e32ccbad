/*
 * Runs a tower encounter whose health drops as its child DamageZones forward hits. Health-fraction
 * thresholds in OnDamaged reveal damage sprites, play sequences, start the rock fall and shake the
 * camera and HUD. Update waits until every non-null startVitals entry is active and dead, or
 * health is at 90% or less, then starts a loop. In that loop the barrage fires until barrageTime
 * passes, an enemy wave spawns, and two seconds after the wave ends the barrage returns. The
 * currentTime and rockFallTime timers are shared between Update, the spawner callbacks and
 * OnDamaged.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

public class Watchtower : MonoBehaviour
{
	[System.Serializable]
	public class SoundEffect
	{
		public string soundName;
		public float volume = 1;
	}

	[System.Serializable]
	public class DamageSprite
	{
		public GameObject sprite;
		public float threshold;
		public string extraSoundName = string.Empty;
	}

	[System.Serializable]
	public class DamageSequence
	{
		public USSequencer sequence;
		public float threshold;
		public bool hasPlayed;
	}

	public GameObject hudPrefab;
	public Transform shakeTarget;
	public SoundEffect[] damagedSounds;
	public string crumbleSoundName;
	public ProjectileSpawner barrageSpawner;
	public ProjectileSpawner rockSpawner;
	public CampaignSpawnController enemySpawner;
	public DamageSprite[] damagedSprites;
	public DamageSequence[] damagedSequences;
	public USSequencer destroyedSequence;
	public tkColorFlash colorFlash;
	public Vitals[] startVitals;
	public string[] rockDialogs;
	public string[] finalRockDialogs;
	public string[] barrageDialogs;

	protected Vitals vitals;
	protected DamageZone[] damageZones;

	/// <summary>
	/// A hidden, unparented object created in Awake and destroyed in OnDestroy; each hit moves it
	/// to place the hit effects.
	/// </summary>
	private Transform effectTarget;
	/// <summary>
	/// Set once when the loop begins; after that Update only advances the timers.
	/// </summary>
	private bool spawnersStarted;
	/// <summary>
	/// Seconds the barrage has been active in the current cycle, reset to 0 whenever the barrage is
	/// switched on.
	/// </summary>
	private float currentTime;
	/// <summary>
	/// Seconds the rock spawner has been active, compared with rockTime on each rock fired.
	/// </summary>
	private float rockFallTime;

	public float barrageTime = 10;
	public float rockTime = 10;
	public float destroyedCameraShakePower = 2;


	//--Methods----------------------------

	private void Awake()
	{
		damageZones = GetComponentsInChildren<DamageZone>();

		foreach(DamageZone dz in damageZones)
		{
			// Every child zone reports its hits to this tower, and the zone's source is set to
			// this tower's transform.
			dz.OnDamaged += OnDamaged;
			dz.source = transform;
		}

		for(int i = 0; i < damagedSequences.Length; ++i)
		{
			// Resetting the flags means each threshold sequence can play once for this instance,
			// whatever was serialized.
			damagedSequences[i].hasPlayed = false;
		}

		vitals = GetComponent<Vitals>();

		GameObject et = new GameObject("EffectTarget");
		et.hideFlags = HideFlags.HideInHierarchy;

		effectTarget = et.transform;

		// The spawners report every shot, and their timers are checked only then.
		barrageSpawner.OnArrowFired += OnArrowFired;
		barrageSpawner.overrideSource = gameObject;
		rockSpawner.OnArrowFired += OnRockFired;
		enemySpawner.OnWaveEnd += OnWaveEnd;
	}

	private void Start()
	{
		SceneManager<EnemyHUDManager>.Instance.AddEnemy(vitals, hudPrefab);
	}

	private void OnArrowFired()
	{
		// The limit is checked only when an arrow fires, so the barrage can run past barrageTime.
		// With barrageTime 10, a shot at 10.2 s ends it.
		if(currentTime >= barrageTime)
		{
			barrageSpawner.gameObject.SetActive(false);

			// The wave starts after a short delay, and that coroutine resets and restarts the
			// enemy spawner.
			StartCoroutine(DelayedActivateWave());
		}
	}

	private void OnRockFired()
	{
		if(rockFallTime >= rockTime)
		{
			rockSpawner.gameObject.SetActive(false);
			// Clearing the field ends the rock phase: Update stops timing it, and both rock
			// triggers in OnDamaged require a non-null spawner.
			rockSpawner = null;
		}
	}

	private void OnWaveEnd(int waveNum)
	{
		enemySpawner.gameObject.SetActive(false);

		// The barrage comes back through DelayedActivateBarrage, which also resets currentTime.
		StartCoroutine(DelayedActivateBarrage());
		
		if(barrageDialogs.Length > 0)
		{
			SceneManagerResource<DialogSystem>.Instance.PlayDialog(barrageDialogs[Random.Range(0, barrageDialogs.Length)]);
		}
	}

	private void OnDestroy()
	{
		if(effectTarget != null)
		{
			Destroy(effectTarget.gameObject);
		}
	}

	private void Update()
	{
		if(!spawnersStarted)
		{
			bool start = true;

			// Null entries are skipped, and any inactive or living entry blocks the start, so an
			// empty array allows it at once.
			for(int i = 0; i < startVitals.Length; ++i) 
			{
				if(startVitals[i] != null)
				{
					if(!startVitals[i].gameObject.activeSelf || !startVitals[i].IsDead)
					{
						start = false;
						break;
					}
				}
			}

			// Health as a fraction of maxHealth also starts the loop; for example, 90 of 100 gives
			// 0.9, which qualifies.
			if(start || vitals.Health / vitals.maxHealth <= 0.9f)
			{
				if(!barrageSpawner.gameObject.activeSelf)
				{
					barrageSpawner.gameObject.SetActive(true);
				}

				spawnersStarted = true;
				currentTime = 0;

				SingletonResource<PromptManager>.Instance.CreateDangerPrompt(barrageSpawner.transform.position, null, 1.5f);
				
				if(barrageDialogs.Length > 0)
				{
					SceneManagerResource<DialogSystem>.Instance.PlayDialog(barrageDialogs[Random.Range(0, barrageDialogs.Length)]);
				}
			}
		}
		else 
		{
			// Each timer advances only while its spawner is active, and it uses world-scaled delta
			// time.
			if(barrageSpawner.gameObject.activeSelf)
			{
				currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			}

			if(rockSpawner != null && rockSpawner.gameObject.activeSelf)
			{
				rockFallTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			}
		}
	}

	public virtual void OnDamaged(GameObject source, DamageData damageData)
	{
		if(source.CompareTag("Enemy"))
		{
			return;
		}

		vitals.Health -= damageData.baseDamage;

		// Registers the Vitals with the enemy HUD again on every hit.
		SceneManager<EnemyHUDManager>.Instance.AddEnemy(vitals, hudPrefab);

		for(int i = 0; i < damagedSounds.Length; ++i)
		{
			MasterAudio.PlaySound3DAndForget(damagedSounds[i].soundName, transform, volumePercentage: damagedSounds[i].volume);
		}

		for(int i = 0; i < damagedSprites.Length; ++i)
		{
			// Thresholds are health fractions: a threshold of 0.5 reveals the sprite at 50 of 100.
			// The activeSelf check keeps each sprite, its sound and its shake to one reveal.
			if(vitals.Health / vitals.maxHealth <= damagedSprites[i].threshold && !damagedSprites[i].sprite.activeSelf)
			{
				damagedSprites[i].sprite.SetActive(true);

				if(!string.IsNullOrEmpty(damagedSprites[i].extraSoundName))
				{
					MasterAudio.PlaySound3DAndForget(damagedSprites[i].extraSoundName, damagedSprites[i].sprite.transform);
				}
				
				Vector3 force = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right;

				// Each running shake is stopped before the new bounce so the new one replaces it.
				ShakeEffect.Stop(CameraSystem.Instance.shakeTarget.gameObject);
				ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, force, 0.25f);
				
				ShakeEffect.Stop(HUDController.Instance.shakeTarget);
				ShakeEffect.Bounce(HUDController.Instance.shakeTarget, force * 10, 0.25f);
			}
		}

		for(int i = 0; i < damagedSequences.Length; ++i)
		{
			// hasPlayed makes each sequence play only the first time its threshold is crossed.
			if(!damagedSequences[i].hasPlayed && vitals.Health / vitals.maxHealth <= damagedSequences[i].threshold)
			{
				damagedSequences[i].sequence.Play();
				damagedSequences[i].hasPlayed = true;	
			}
		}

		if((vitals.Health / vitals.maxHealth <= 0.5f) && rockSpawner != null && !rockSpawner.gameObject.activeSelf)
		{
			Vector3 force = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right;

			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, force, 10, 3.5f);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, force * 10, 10, 3.5f);
			
			// Setting currentTime to barrageTime makes the next barrage shot end the barrage and
			// start a wave.
			currentTime = barrageTime;
			rockFallTime = 0;

			rockSpawner.gameObject.SetActive(true);

			SingletonResource<PromptManager>.Instance.CreateDangerPrompt(rockSpawner.transform.position, null, 1.5f);

			if(rockDialogs.Length > 0)
			{
				SceneManagerResource<DialogSystem>.Instance.PlayDialog(rockDialogs[Random.Range(0, rockDialogs.Length)]);
			}

			if(!string.IsNullOrEmpty(crumbleSoundName))
			{
				// The crumble sound lasts 3.5 s, matching the rock-start shake.
				StartCoroutine(DelayedPlayCrumbleSound(3.5f));
			}
		}

		// The final rock trigger uses finalRockDialogs and no shake or crumble sound, and it still
		// needs the rock spawner to exist and be inactive.
		if((vitals.Health / vitals.maxHealth <= 0.2f) && rockSpawner != null && !rockSpawner.gameObject.activeSelf)
		{
			currentTime = barrageTime;
			rockFallTime = 0;

			rockSpawner.gameObject.SetActive(true);

			SingletonResource<PromptManager>.Instance.CreateDangerPrompt(rockSpawner.transform.position, null, 1.5f);

			if(finalRockDialogs.Length > 0)
			{
				SceneManagerResource<DialogSystem>.Instance.PlayDialog(finalRockDialogs[Random.Range(0, finalRockDialogs.Length)]);
			}
		}

		// Places the effects 2 units above the source and 2.5 units toward the tower. With the
		// source at x 0 and the tower at x 10, the effects appear at x 2.5.
		Vector3 effectDirection = source.transform.position.x < transform.position.x ? Vector3.right : -Vector3.right;
		effectTarget.position = source.transform.position + Vector3.up * 2 + effectDirection * 2.5f;

		CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Custom1, ActionEffectData.TriggerTime.Start, effectTarget);

		// Custom2 effects appear on about half of hits.
		if(Random.value < 0.5f)
		{
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Custom2, ActionEffectData.TriggerTime.Start, effectTarget);
		}

		if(vitals.IsDead)
		{
			// vibrate and shake screen.
			colorFlash.Stop();
			ShakeEffect.Stop(shakeTarget.gameObject);

			Vector3 force = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right * destroyedCameraShakePower;
			// Camera and HUD are each unlocked, shaken for 7 s with vibration, then locked for the
			// same 7 s.
			ShakeEffect.Unlock(CameraSystem.Instance.shakeTarget.gameObject);
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, force, 10, 7).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Lock(CameraSystem.Instance.shakeTarget.gameObject, 7);

			ShakeEffect.Unlock(HUDController.Instance.shakeTarget);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, force * 10, 10, 7).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Lock(HUDController.Instance.shakeTarget, 7);

			if(!string.IsNullOrEmpty(crumbleSoundName))
			{
				// Any crumble already playing is stopped so only the 8 s destruction crumble is
				// heard.
				MasterAudio.StopAllOfSound(crumbleSoundName);
				StartCoroutine(DelayedPlayCrumbleSound(8));
			}
			
			// destroyed effects
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform);

			// Destruction switches off the barrage and removes current enemies before the enemy
			// spawner is disabled.
			barrageSpawner.gameObject.SetActive(false);

			enemySpawner.KillAll();

			enemySpawner.gameObject.SetActive(false);

			if(destroyedSequence != null)
			{
				destroyedSequence.Play();
			}
		}
		else 
		{
			// A hit that does not kill gets a small shake and one color flash. The highlight is
			// hidden after one flash period; for example, flashSpeed 4 gives 0.25 s.
			ShakeEffect.Shake(shakeTarget.gameObject, Vector3.right * .3f, 12, .3f);

			colorFlash.gameObject.SetActive(true);
			colorFlash.FlashColor(colorFlash.flashSpeed);

			StartCoroutine(DelayedDisableHighlight(1 / colorFlash.flashSpeed));
		}
	}	

	private System.Collections.IEnumerator DelayedDisableHighlight(float delay)
	{
		yield return new WaitForSeconds(delay);

		colorFlash.gameObject.SetActive(false);
	}

	private System.Collections.IEnumerator DelayedActivateWave()
	{
		yield return new WaitForSeconds(0.1f); // wait for watchtower to send arrow (game view)

		enemySpawner.ResetWaves();
		enemySpawner.gameObject.SetActive(true);

		enemySpawner.TriggerSpawning();
	}

	private System.Collections.IEnumerator DelayedActivateBarrage()
	{
		yield return new WaitForSeconds(2); // wait for wave to spawn out (game view)

		// The tower may die during the two-second wait; in that case the barrage is not switched
		// back on.
		if(vitals.IsDead)
		{
			yield break;
		}

		SingletonResource<PromptManager>.Instance.CreateDangerPrompt(barrageSpawner.transform.position, null, 1.5f);
		barrageSpawner.gameObject.SetActive(true);

		currentTime = 0;
	}

	private System.Collections.IEnumerator DelayedPlayCrumbleSound(float duration)
	{
		// Starts quietly at volume 0.1 and waits one frame before reading the playing variation,
		// then stops if none exists.
		PlaySoundResult rslt = MasterAudio.PlaySound3DAtTransform(crumbleSoundName, transform, 0.1f);

		yield return null;

		if (rslt == null || rslt.ActingVariation == null)
		{
			yield break;
		}

		rslt.ActingVariation.FadeToVolume(1, 0.25f);

		// Holds full volume so the fade ends at about duration. A duration of 3.5 holds 3.0 s,
		// then fades for 0.5 s; the hold is at least 0.1 s.
		yield return new WaitForSeconds(Mathf.Max(0.1f, duration - 0.5f));

		rslt.ActingVariation.FadeOutNow(0.5f);

		yield return new WaitForSeconds(0.5f);

		rslt.ActingVariation.Stop(false);
	}
}
