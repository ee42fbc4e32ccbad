/*
 * Handles hits on a sub-part of the tower through its child DamageZones. Each hit lowers the
 * Vitals and compares health as a fraction of maxHealth with per-entry thresholds. Those
 * thresholds reveal damage sprites, hide or show objects and play sequences once. It also places
 * hit effects and plays the destroyed sequence once the Vitals die. It has no spawners, HUD entry
 * or shakes.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

public class WatchtowerChild : MonoBehaviour
{
	[System.Serializable]
	public class DamageSprite
	{
		public GameObject sprite;
		public float threshold;
		public string extraSoundName = string.Empty;
	}

	[System.Serializable]
	public class DisabledObjects
	{
		public GameObject disabledsprite;
		public float threshold;
	}

	[System.Serializable]
	public class EnabledObjects
	{
		public GameObject enabledsprite;
		public float threshold;
	}

	[System.Serializable]
	public class DamageSequence
	{
		public USSequencer sequence;
		public float threshold;
		public bool hasPlayed;
	}

	public DamageSprite[] damagedSprites;
	public DisabledObjects[] disabledObjects;
	public EnabledObjects[] enabledObjects;
	public DamageSequence[] damagedSequences;
	public USSequencer destroyedSequence;
	public Vitals[] startVitals;

	protected Vitals vitals;
	protected DamageZone[] damageZones;

	/// <summary>
	/// A hidden object created in Awake and destroyed in OnDestroy; each hit moves it to place the
	/// hit effects.
	/// </summary>
	private Transform effectTarget;
	private float currentTime;
	private float rockFallTime;
	
	//--Methods----------------------------

	private void Awake()
	{
		damageZones = GetComponentsInChildren<DamageZone>();

		foreach(DamageZone dz in damageZones)
		{
			// Every child zone sends its hits to this part, with this transform as the zone's
			// source.
			dz.OnDamaged += OnDamaged;
			dz.source = transform;
		}

		for(int i = 0; i < damagedSequences.Length; ++i)
		{
			// Clears the flags so each threshold sequence can play once for this instance.
			damagedSequences[i].hasPlayed = false;
		}

		vitals = GetComponent<Vitals>();

		GameObject et = new GameObject("EffectTarget");
		et.hideFlags = HideFlags.HideInHierarchy;

		effectTarget = et.transform;
	}

	private void Start()
	{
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
	
	}

	public virtual void OnDamaged(GameObject source, DamageData damageData)
	{
		if(source.CompareTag("Enemy"))
		{
			return;
		}

		// Enemy-tagged sources were rejected above, so only other sources lower health here.
		vitals.Health -= damageData.baseDamage;

		for(int i = 0; i < damagedSprites.Length; ++i)
		{
			// The activeSelf check means each sprite and its optional sound are triggered once;
			// for example, threshold 0.3 reveals at 30 of 100 health.
			if(vitals.Health / vitals.maxHealth <= damagedSprites[i].threshold && !damagedSprites[i].sprite.activeSelf)
			{
				damagedSprites[i].sprite.SetActive(true);

				if(!string.IsNullOrEmpty(damagedSprites[i].extraSoundName))
				{
					MasterAudio.PlaySound3DAndForget(damagedSprites[i].extraSoundName, damagedSprites[i].sprite.transform);
				}
			}
		}

		for(int i = 0; i < disabledObjects.Length; ++i)
		{
			// Objects are hidden once health reaches their fraction and stay hidden, because
			// nothing here turns them back on.
			if(vitals.Health / vitals.maxHealth <= disabledObjects[i].threshold && disabledObjects[i].disabledsprite.activeSelf)
			{
				disabledObjects[i].disabledsprite.SetActive(false);
			}
		}

		for(int i = 0; i < enabledObjects.Length; ++i)
		{
			// Objects are shown once health reaches their fraction and are not hidden again here.
			if(vitals.Health / vitals.maxHealth <= enabledObjects[i].threshold && !enabledObjects[i].enabledsprite.activeSelf)
			{
				enabledObjects[i].enabledsprite.SetActive(true);
			}
		}

		for(int i = 0; i < damagedSequences.Length; ++i)
		{
			if(!damagedSequences[i].hasPlayed && vitals.Health / vitals.maxHealth <= damagedSequences[i].threshold)
			{
				damagedSequences[i].sequence.Play();
				damagedSequences[i].hasPlayed = true;	
			}
		}

		// Effects appear 2 units above the source and 2.5 units toward this part, as on the main
		// tower.
		Vector3 effectDirection = source.transform.position.x < transform.position.x ? Vector3.right : -Vector3.right;
		effectTarget.position = source.transform.position + Vector3.up * 2 + effectDirection * 2.5f;

		CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Custom1, ActionEffectData.TriggerTime.Start, effectTarget);

		if(Random.value < 0.5f)
		{
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Custom2, ActionEffectData.TriggerTime.Start, effectTarget);
		}

		// Every hit that leaves the Vitals dead replays the destroyed sequence, if one is set.
		if(vitals.IsDead)
		{
			// destroyed effects
		
			if(destroyedSequence != null)
			{
				destroyedSequence.Play();
			}
		}
	}	
}
