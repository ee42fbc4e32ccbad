/*
 * A pickup that hands out a weapon. Each time it is taken, it spawns a fresh copy of spawnPrefab
 * at its own position and drops that copy. One frame later a coroutine forces the copy into the
 * hero's hands. When unlimitedPickups is off, currentCount is checked against totalCount, and the
 * pickup can destroy itself once the count is used up. Update hides weaponSprite whenever
 * CanPickUp is false, unless alwaysShow is set. It shows a count label only in developer mode.
 */
using UnityEngine;
using System.Collections;

public class WeaponPickup : Pickup
{
	public tk2dTextMesh stateLabel;
	public GameObject spawnPrefab;
	public GameObject weaponSprite;
	public bool alwaysShow = false;
	public bool unlimitedPickups = true;
	public int totalCount = 0;
	/// <summary>
	/// Raised once for each accepted PickedUp call, including calls with a null source.
	/// </summary>
	private int currentCount = 0;
	public bool destroyWhenDepleted = true;

	public override void Update()
	{
		// This is set before base.Update runs. Nothing in this class sets canPickUp back to true.
		if(!unlimitedPickups && currentCount >= totalCount)
		{
			canPickUp = false;
		}
		
		base.Update();

		if(!alwaysShow)
		{
			if(weaponSprite != null)
			{
				if(CanPickUp && !weaponSprite.activeSelf)
				{
					weaponSprite.SetActive(true);
				}
				else if(!CanPickUp && weaponSprite.activeSelf)
				{
					weaponSprite.SetActive(false);
				}
			}
		}
		
		if(stateLabel != null)
		{
			if(stateLabel.gameObject.activeSelf)
			{
				if(!GlobalVariables.developerMode)
				{
					stateLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				if(GlobalVariables.developerMode)
				{
					stateLabel.gameObject.SetActive(true);
				}
			}
			
			if(GlobalVariables.developerMode)
			{
            	stateLabel.transform.rotation = Quaternion.identity;

				// For example, after two of five pickups this shows "2/5".
				stateLabel.text = unlimitedPickups ? "..." : (currentCount.ToString() + "/" + totalCount);
			}
		}
	}

	public override void PickedUp(HeroBrain source)
	{
		// A depleted pickup ignores the call completely: it neither calls base.PickedUp nor
		// counts.
		if(!unlimitedPickups && currentCount >= totalCount)
		{
			return;
		}

		if(source != null)
		{			
			GameObject go = Object.Instantiate(spawnPrefab, transform.position, transform.rotation) as GameObject;

			Projectile projectile = go.GetComponent<Projectile>();
			if(projectile != null)
			{
				projectile.dropOnStart = false;
				projectile.Drop(transform.position, 0f, Quaternion.identity, true, false);
			}

			// Both components are checked separately, so a prefab that carries both a Projectile
			// and a Weapon gets Drop called twice.
			Weapon weapon = go.GetComponent<Weapon>();
			if(weapon != null)
			{
				weapon.dropOnStart = false;
				weapon.Drop(transform.position, 0f, Quaternion.identity, true, false);
			}

			go.SendMessage("OnWeaponSpawned", gameObject, SendMessageOptions.DontRequireReceiver);

			StartCoroutine(DelayedPickupWeapon(go, source));
		}
		
		base.PickedUp(source);
		
		// The count rises here, in the same frame. So the coroutine, which checks one frame later,
		// sees it. With totalCount 1, the first pickup makes the count 1, and the next frame 1 >=
		// 1 destroys the pickup.
		currentCount++;
	}
	
	/// <summary>
	/// The spawned object goes to brain.ForcePickup as a Projectile when Projectile.IsProjectile
	/// says so. Otherwise it goes as a Weapon.
	/// </summary>
	IEnumerator DelayedPickupWeapon(GameObject go, HeroBrain brain)
	{
		yield return null;
		
		if(Projectile.IsProjectile(go))
		{
			brain.ForcePickup(go.GetComponent<Projectile>(), false, true);
		}
		else
		{
			brain.ForcePickup(go.GetComponent<Weapon>(), false, true);
		}
		
		if(destroyWhenDepleted && !unlimitedPickups && currentCount >= totalCount)
		{
			Destroy(gameObject);
		}
	}
}
