/*
 * Lets a hero lift a scenery object. PickedUp spawns spawnPrefab in its place, hands this object
 * to it through OnWeaponSpawned and hides the renderers. One frame later it forces the hero to
 * hold the spawned item. throwsToBreak decides whether a throw lands and restores the object or
 * breaks it; OverheadProjectile decrements it on each landing. Despawn starts a two-second blink,
 * after which the object returns to its pool or is destroyed.
 */
using PathologicalGames;
using System.Collections;
using UnityEngine;

public class OverheadProjectilePickup : Pickup
{
	public GameObject spawnPrefab;

	public GameObject[] disableOnPickup;

	/// <summary>
	/// These renderers are hidden on pickup, toggled while despawning and re-shown in OnEnable.
	/// </summary>
	public Renderer[] pickupRenderers;

	/// <summary>
	/// Example: at 1, a throw lands and brings it down to 0; the next throw breaks the object.
	/// </summary>
	public int throwsToBreak;

	private bool despawning;

	private bool deadBlink;

	private float despawnTime;

	public bool inheritScale = true;

	public string pickupEffectName = string.Empty;

	/// <summary>
	/// The projectile reactivates this object after it has been hidden, so the renderers and blink
	/// state are reset here.
	/// </summary>
	private void OnEnable()
	{
		for (int i = 0; i < pickupRenderers.Length; i++)
		{
			pickupRenderers[i].enabled = true;
		}
		despawning = false;
		deadBlink = false;
	}

	public override void OnSpawned()
	{
		despawning = false;
		deadBlink = false;
		base.OnSpawned();
	}

	public override void Update()
	{
		base.Update();
		if (despawning)
		{
			despawnTime += TimeUtils.GetDeltaTime();
			// sin(t * 20) has a period of about 0.31 s, so the renderers blink about six times
			// over the two seconds. deadBlink tracks the current state, so each sign change
			// toggles them only once.
			float blinkWave = Mathf.Sin(despawnTime * 20f);
			if (blinkWave < 0f && !deadBlink)
			{
				deadBlink = true;
				for (int i = 0; i < pickupRenderers.Length; i++)
				{
					pickupRenderers[i].enabled = false;
				}
			}
			else if (blinkWave >= 0f && deadBlink)
			{
				deadBlink = false;
				for (int j = 0; j < pickupRenderers.Length; j++)
				{
					pickupRenderers[j].enabled = true;
				}
			}
			// despawning stays true after removal; OnEnable and OnSpawned reset it.
			if (despawnTime >= 2f)
			{
				if (isPooled)
				{
					PoolManager.Pools[poolName].Despawn(base.transform);
				}
				else
				{
					Object.Destroy(base.gameObject);
				}
			}
		}
	}

	public void Despawn()
	{
		// Repeated calls do not restart the two-second timer.
		if (!despawning)
		{
			despawning = true;
			deadBlink = false;
			despawnTime = 0f;
			canPickUp = false;
		}
	}

	public override void PickedUp(HeroBrain source)
	{
		if (source != null)
		{
			GameObject spawned = Object.Instantiate(spawnPrefab, base.transform.position, base.transform.rotation);
			OverheadProjectile overheadProjectile = spawned.GetComponent<OverheadProjectile>();
			if (overheadProjectile != null)
			{
				overheadProjectile.landOnGround = throwsToBreak > 0;
			}
			for (int i = 0; i < disableOnPickup.Length; i++)
			{
				if (disableOnPickup[i] != null)
				{
					disableOnPickup[i].SetActive(false);
				}
			}
			if (inheritScale)
			{
				spawned.transform.localScale = base.transform.localScale;
			}
			// DontRequireReceiver avoids an error if the spawned prefab has no OnWeaponSpawned
			// handler.
			spawned.SendMessage("OnWeaponSpawned", base.gameObject, SendMessageOptions.DontRequireReceiver);
			for (int j = 0; j < pickupRenderers.Length; j++)
			{
				pickupRenderers[j].enabled = false;
			}
			StartCoroutine(DelayedPickupWeapon(spawned, source));
		}
		if (!string.IsNullOrEmpty(pickupId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
		if (!string.IsNullOrEmpty(pickupEffectName))
		{
			NamedActionData.CreateAllActionEffects(base.gameObject, pickupEffectName, ActionEffectData.TriggerTime.Start, base.transform, false, Vector3.zero, Vector3.zero);
		}
		if (!string.IsNullOrEmpty(pickupSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(pickupSoundName, base.transform);
		}
	}

	private IEnumerator DelayedPickupWeapon(GameObject go, HeroBrain brain)
	{
		// Waits one frame after spawning, then gives the object to the hero, as a Projectile if it
		// is one and as a Weapon otherwise.
		yield return null;
		if (Projectile.IsProjectile(go))
		{
			brain.ForcePickup(go.GetComponent<Projectile>(), false, true);
		}
		else
		{
			brain.ForcePickup(go.GetComponent<Weapon>(), false, true);
		}
	}
}
