/*
 * Makes an object react to hits from any DamageZone beneath it. On a hit it throws wood chunks,
 * plays effects, shakes, flashes and counts hits toward a trigger, and when Vitals is assigned it
 * also takes damage and dies. Awake subscribes OnDamaged to the zones and, if spawnChunks is set,
 * loads the chunk prefabs that SpawnChunks picks from, so Awake must run before any hit. Hits from
 * a HeroBrain are reported through OnAttacked together with the attack tag. A coroutine hides the
 * flash highlights again after a delay.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class Dummy : MonoBehaviour
{
	public Dummy()
	{
	}

	public event Action<Dummy, HeroBrain, string, bool> OnAttacked;

	public virtual void Awake()
	{
		this.damageZones = base.GetComponentsInChildren<DamageZone>();
		foreach (DamageZone damageZone in this.damageZones)
		{
			damageZone.OnDamaged += this.OnDamaged;
			// Marks this dummy's transform as the source on every zone.
			damageZone.source = base.transform;
		}
		if (this.spawnChunks)
		{
			this.chunkPrefabs = new GameObject[8];
			for (int i = 0; i < this.chunkPrefabs.Length; i++)
			{
				// Loads Chunks/WoodChunk1 through WoodChunk8 from Resources. An entry that fails
				// to load stays null, and SpawnChunks skips it.
				this.chunkPrefabs[i] = (Resources.Load("Chunks/WoodChunk" + (i + 1)) as GameObject);
			}
		}
	}

	public void SpawnChunks(float minForce, float maxForce, int chunkCount)
	{
		for (int i = 0; i < chunkCount; i++)
		{
			Vector3 velocity = Vector3.up * UnityEngine.Random.Range(minForce, maxForce);
			velocity = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-60f, 60f)) * velocity;
			// Clamp01 uses the unnormalised dot product, so any upward speed of 1 or more adds the
			// full maxForce. With forces 6 to 10, a speed of 8 tilted 60 degrees keeps 4 upward
			// and gains 10, giving 14.
			velocity += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, velocity));
			GameObject chunkPrefab = this.chunkPrefabs[UnityEngine.Random.Range(0, this.chunkPrefabs.Length)];
			if (chunkPrefab != null)
			{
				// The chunk starts two units above the dummy, shifted by up to half a unit in X
				// and in Y.
				GameObject chunk = UnityEngine.Object.Instantiate(chunkPrefab, base.transform.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity) as GameObject;
				Rigidbody body = chunk.GetComponent<Rigidbody>();
				Quaternion tilt = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-30f, 30f));
				velocity = tilt * velocity;
				velocity.z = UnityEngine.Random.Range(-1f, 1f);
				body.velocity = velocity;
				// Spins about Z with a magnitude from 900 to 2160 and a random sign.
				body.angularVelocity = new Vector3(0f, 0f, (UnityEngine.Random.value >= 0.5f) ? UnityEngine.Random.Range(900f, 2160f) : UnityEngine.Random.Range(-2160f, -900f));
				tk2dSprite sprite = chunk.GetComponentInChildren<tk2dSprite>();
				// X and Y share one factor, so the chunk keeps its proportions.
				float scaleFactor = UnityEngine.Random.Range(1f, 2.5f);
				Vector3 scale = sprite.scale;
				scale.x *= scaleFactor;
				scale.y *= scaleFactor;
				sprite.scale = scale;
			}
		}
	}

	public virtual void OnDamaged(GameObject source, DamageData damageData)
	{
		if (this.spawnChunks)
		{
			this.SpawnChunks(6f, 10f, 5);
		}
		CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, base.transform, default(Vector3), default(Vector3), true);
		// shakeRotation picks a rotation about Z instead of a movement along X. shakeTarget must
		// be assigned.
		ShakeEffect.Shake(this.shakeTarget.gameObject, (!this.shakeRotation) ? (Vector3.right * this.shakeStrength) : (Vector3.forward * this.shakeStrength), this.shakeSpeed, this.shakeDuration, 0f, (!this.shakeRotation) ? ShakeEffect.ShakeTarget.Position : ShakeEffect.ShakeTarget.Rotation);
		HeroBrain heroBrain = (!(source == null)) ? source.GetComponent<HeroBrain>() : null;
		if (heroBrain != null)
		{
			// The tag carried by the damage wins, and the hero's current attack tag is the
			// fallback.
			string attackTag = (!string.IsNullOrEmpty(damageData.sourceAttackTag)) ? damageData.sourceAttackTag : heroBrain.CurrentAttackTag;
			if (this.OnAttacked != null)
			{
				this.OnAttacked(this, heroBrain, attackTag, false);
			}
		}
		if (this.colorFlashes.Length > 0)
		{
			for (int i = 0; i < this.colorFlashes.Length; i++)
			{
				this.colorFlashes[i].gameObject.SetActive(true);
				this.colorFlashes[i].FlashColor(this.colorFlashes[i].flashSpeed);
			}
			// One coroutine hides all flashes after one period of the first flash. For example, a
			// flashSpeed of 2 hides them after 0.5 seconds.
			base.StartCoroutine(this.DelayedDisableHighlights(1f / this.colorFlashes[0].flashSpeed));
		}
		this.currentHit++;
		// With hitsPerTrigger 2, every second hit fires the trigger and restarts the count.
		if (this.trigger != null && this.currentHit >= this.hitsPerTrigger)
		{
			this.trigger.ForceTrigger(base.gameObject, null);
			this.currentHit = 0;
		}
		if (this.vitals != null)
		{
			this.vitals.Health -= damageData.baseDamage;
			// At zero health or below, the death sounds and effects play before the object is
			// deactivated or destroyed.
			if (this.vitals.Health <= 0f)
			{
				for (int j = 0; j < this.deathSoundNames.Length; j++)
				{
					MasterAudio.PlaySound3DAndForget(this.deathSoundNames[j], base.transform, false, 1f, null, 0f, null);
				}
				CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, base.transform, default(Vector3), default(Vector3), true);
				if (this.deactivateOnDeath)
				{
					base.gameObject.SetActive(false);
				}
				else
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			else
			{
				for (int k = 0; k < this.damagedSoundNames.Length; k++)
				{
					MasterAudio.PlaySound3DAndForget(this.damagedSoundNames[k], base.transform, false, 1f, null, 0f, null);
				}
			}
		}
		else
		{
			// Without Vitals the dummy never dies, and each hit only plays the damaged sounds.
			for (int i = 0; i < this.damagedSoundNames.Length; i++)
			{
				MasterAudio.PlaySound3DAndForget(this.damagedSoundNames[i], base.transform, false, 1f, null, 0f, null);
			}
		}
	}

	private IEnumerator DelayedDisableHighlights(float delay)
	{
		yield return new WaitForSeconds(delay);
		for (int i = 0; i < this.colorFlashes.Length; i++)
		{
			// Flashes destroyed during the wait are skipped.
			if (this.colorFlashes[i] != null)
			{
				this.colorFlashes[i].gameObject.SetActive(false);
			}
		}
		yield break;
	}

	public bool breakOnHit;

	public bool deactivateOnDeath;

	public Transform shakeTarget;

	public Vitals vitals;

	public float shakeStrength = 0.3f;

	public bool shakeRotation;

	public float shakeSpeed = 12f;

	public float shakeDuration = 0.25f;

	public string[] damagedSoundNames;

	public string[] deathSoundNames;

	public tkColorFlash[] colorFlashes;

	public TriggerBase trigger;

	public bool spawnChunks = true;

	public int hitsPerTrigger = 2;

	private int currentHit;

	private GameObject[] chunkPrefabs;

	protected DamageZone[] damageZones;
}
