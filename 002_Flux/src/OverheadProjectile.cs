/*
 * Stands in for a liftable scenery object while a hero carries, throws or drops it.
 * OverheadProjectilePickup spawns it and passes the original object to OnWeaponSpawned, which
 * keeps it in sourceObject. SetGrabbed hides that original. Toss reshapes the throw. OnSceneHit
 * then bounces, lands the original back on the ground, or breaks or explodes it. Drop tweens it
 * along an arc, and DelayedDropped restores the original when the arc ends. The landing and drop
 * paths clear sourceObject before destroying this object, so OnDestroy leaves the restored
 * original alive; the other paths leave it set, so OnDestroy removes the original too.
 */
using System.Collections;
using UnityEngine;

public class OverheadProjectile : Projectile
{
	/// <summary>
	/// The original scenery object; OnDestroy destroys it whenever this field is still set.
	/// </summary>
	public GameObject sourceObject;

	/// <summary>
	/// Added to the height once at spawn and again to the drop target point.
	/// </summary>
	public float dropOffset;

	public bool bounceOnGround;

	public bool landOnGround;

	/// <summary>
	/// Counts downward ground bounces in OnSceneHit; the bounce chain ends once it reaches
	/// maxBounces.
	/// </summary>
	private int currentBounces;

	/// <summary>
	/// With the defaults, a toss of (8, 0, 0) becomes (8 * 0.25, 0 + 1, 0) = (2, 1, 0).
	/// </summary>
	public float throwSpeedFactor = 0.25f;

	public float throwUpExtraSpeed = 1f;

	public string sceneHitSoundName = string.Empty;

	public string droppedSoundName = string.Empty;

	public string droppedEffectName = string.Empty;

	public int maxBounces = 2;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (sourceObject != null)
		{
			Object.Destroy(sourceObject);
		}
	}

	/// <summary>
	/// Reached through SendMessage from OverheadProjectilePickup.PickedUp with the pickup's own
	/// GameObject. If the source has a Destructible, its damaged sprite (when damaged and named)
	/// and its colour are copied onto normalSprite.
	/// </summary>
	public void OnWeaponSpawned(GameObject source)
	{
		sourceObject = source;
		base.transform.position += Vector3.up * dropOffset;
		if (normalSprite != null)
		{
			Destructible sourceDestructible = source.GetComponent<Destructible>();
			if (sourceDestructible != null)
			{
				tk2dSprite sprite = normalSprite.GetComponent<tk2dSprite>();
				if (sourceDestructible.IsDamaged && !string.IsNullOrEmpty(sourceDestructible.damagedSpriteName))
				{
					sprite.SetSprite(sourceDestructible.damagedSpriteName);
				}
				sprite.color = sourceDestructible.SpriteColor;
			}
		}
	}

	public override void SetGrabbed()
	{
		base.SetGrabbed();
		hasHit = true;
		// The original stays hidden while held; only the landing, breaking and drop paths
		// reactivate it.
		sourceObject.SetActive(false);
	}

	public override void Toss(Vector3 vel)
	{
		base.Toss(vel * throwSpeedFactor + Vector3.up * throwUpExtraSpeed);
	}

	public override void Drop(Vector3 targetPos, float dropHeight, Quaternion rotation, bool instant = false, bool usePhysics = false)
	{
		// A dropped object can no longer be picked up, and its damageTags are emptied below.
		hasHit = true;
		hasDamaged = true;
		canPickUp = false;
		bool foundNavPoint = false;
		Vector3 foundPt = Vector3.zero;
		// Probes for a nav position at targetPos and then up to nine more, each one unit lower
		// (targetPos, targetPos - 1y, ... targetPos - 9y), with the same arguments each time. If
		// none is found it falls back to targetPos.
		for (int i = 0; i < 10; i++)
		{
			if (NavUtils.GetNearestPosition(targetPos - Vector3.up * i, 1f, int.MaxValue, out foundPt))
			{
				foundNavPoint = true;
				break;
			}
		}
		if (!foundNavPoint)
		{
			foundPt = targetPos;
		}
		foundPt.y += dropOffset;
		// The apex sits midway between start and target, at the start height plus dropHeight; from
		// (0,0,0) to (4,0,0) with dropHeight 2 it is (2,2,0).
		Vector3 apex = Vector3.Lerp(base.transform.position, foundPt, 0.5f);
		apex.y = base.transform.position.y + dropHeight;
		// Duration is the length of both straight legs divided by dropSpeed; in the example above,
		// 2 * 2.83 = 5.66, so with a dropSpeed of 4 it is about 1.41 s.
		float dropDuration = Vector3.Distance(base.transform.position, apex) / dropSpeed + Vector3.Distance(apex, foundPt) / dropSpeed;
		// The start and end points are repeated because LeanTween's spline uses the first and last
		// points only as control points; this makes the path pass through both ends.
		LeanTween.moveSpline(base.gameObject, new Vector3[5]
		{
			base.transform.position,
			base.transform.position,
			apex,
			foundPt,
			foundPt
		}, dropDuration).setEase(dropCurve);
		// The rotation finishes within 0.25 s, or within the drop duration if that is shorter.
		LeanTween.rotate(base.gameObject, rotation.eulerAngles, Mathf.Min(0.25f, dropDuration));
		damageTags = new string[0];
		if (heldSprite != null)
		{
			heldSprite.SetActive(false);
			normalSprite.SetActive(true);
		}
		// Runs after the tween has had its full duration, then restores the original at the
		// landing spot.
		StartCoroutine(DelayedDropped(dropDuration));
	}

	protected override void OnDamageZoneHit(DamageZone damageZone)
	{
		base.OnDamageZoneHit(damageZone);
	}

	protected override void OnSceneHit(Collider hitCollider, Vector3 hitPt, Vector3 hitNormal)
	{
		if (sourceObject != null)
		{
			FixedRotation fixedRotation = sourceObject.GetComponent<FixedRotation>();
			if (fixedRotation != null)
			{
				sourceObject.transform.rotation = Quaternion.Euler(fixedRotation.globalRotation);
			}
			if (!string.IsNullOrEmpty(sceneHitSoundName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(sceneHitSoundName, base.transform);
			}
			Vector3 foundPos = Vector3.zero;
			// Looks for ground from half a unit above the hit point to one unit below it;
			// groundFound gates both the bounce branch and the landing branch.
			bool groundFound = NavUtils.Cast(hitPt + Vector3.up * 0.5f, hitPt - Vector3.up, int.MaxValue, 0.5f, out foundPos);
			if (bounceOnGround && groundFound)
			{
				// Only downward motion bounces: y is reversed and x is kept, both scaled by 0.75.
				// For example (4, -6) becomes (3, 4.5), and the bounce is counted.
				if (velocity.y < 0f)
				{
					if (!string.IsNullOrEmpty(droppedEffectName))
					{
						NamedActionData.CreateAllActionEffects(base.gameObject, droppedEffectName, ActionEffectData.TriggerTime.Start, base.transform, false, Vector3.zero, Vector3.zero);
					}
					velocity.y = (0f - velocity.y) * 0.75f;
					velocity.x *= 0.75f;
					currentBounces++;
				}
				// Keeps flying while either speed component exceeds 1 and bounces remain. With
				// maxBounces 2, the second downward ground hit always falls through to landing or
				// breaking.
				if ((Mathf.Abs(velocity.x) > 1f || Mathf.Abs(velocity.y) > 1f) && currentBounces < maxBounces)
				{
					return;
				}
				Debug.Log("" + velocity);
			}
			// landOnGround is set by the pickup when throwsToBreak is above zero; otherwise the
			// else branch breaks the object.
			if (landOnGround && groundFound)
			{
				base.transform.position = foundPos;
				sourceObject.SetActive(true);
				// Detaches only if parented here; otherwise destroying this projectile would also
				// destroy the restored object as its child.
				if (sourceObject.transform.parent == base.transform)
				{
					sourceObject.transform.parent = null;
				}
				sourceObject.transform.position = foundPos;
				OverheadProjectilePickup pickup = sourceObject.GetComponent<OverheadProjectilePickup>();
				if (pickup != null)
				{
					// Uses up one throw, and a zero cooldown lets CanPickUp pass again at once.
					pickup.throwsToBreak--;
					pickup.spawnCooldown = 0f;
				}
				if (!string.IsNullOrEmpty(droppedEffectName))
				{
					NamedActionData.CreateAllActionEffects(base.gameObject, droppedEffectName, ActionEffectData.TriggerTime.Start, base.transform, false, Vector3.zero, Vector3.zero);
				}
				// Places the effect anchor at stickPoint in the projectile's rotated frame, facing
				// up along the hit normal.
				effectTarget.position = base.transform.position + base.transform.rotation * stickPoint;
				effectTarget.rotation = Quaternion.LookRotation(Vector3.forward, hitNormal);
				CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Custom1, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero);
				Destructible destructible = sourceObject.GetComponent<Destructible>();
				if (destructible != null)
				{
					// Knockback is 2 units to the right for positive horizontal velocity, and to
					// the left otherwise, including zero.
					destructible.Knockback((velocity.x > 0f) ? (Vector3.right * 2f) : ((-Vector3.right) * 2f));
				}
				else
				{
					ShakeEffect.Shake(sourceObject, Vector3.right * 0.3f, 12f, 0.25f);
				}
				sourceObject = null;
				Object.Destroy(base.gameObject);
			}
			else
			{
				// sourceObject stays set on these paths, so OnDestroy also destroys the original
				// once this object is gone. Destroy is deferred to the end of the frame, so the
				// lines after it still run.
				Destructible destructible = sourceObject.GetComponent<Destructible>();
				if (destructible != null)
				{
					Object.Destroy(base.gameObject);
					sourceObject.SetActive(true);
					sourceObject.transform.position = base.transform.position;
					destructible.Break(source);
				}
				else
				{
					BombBarrel bombBarrel = sourceObject.GetComponent<BombBarrel>();
					if (bombBarrel != null)
					{
						Object.Destroy(base.gameObject);
						sourceObject.SetActive(true);
						sourceObject.transform.position = base.transform.position;
						bombBarrel.Explode(source);
					}
					else
					{
						CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, base.transform);
						AudioEffect.PlaySound(base.gameObject, AudioEffect.AudioEffectType.Death);
						Object.Destroy(base.gameObject);
					}
				}
			}
			return;
		}
		// Reached only when no original object is attached.
		Debug.LogError("Source object is null");
	}

	private IEnumerator DelayedDropped(float delay)
	{
		yield return new WaitForSeconds(delay);
		sourceObject.SetActive(true);
		Vector3 foundPos = Vector3.zero;
		// Casts from one unit above to five below, shifted 0.1 toward -forward; if nothing is hit,
		// the original goes to the projectile's own position.
		if (NavUtils.Cast(base.transform.position + Vector3.up - Vector3.forward * 0.1f, base.transform.position - Vector3.up * 5f - Vector3.forward * 0.1f, int.MaxValue, 0.25f, out foundPos))
		{
			sourceObject.transform.position = foundPos;
		}
		else
		{
			sourceObject.transform.position = base.transform.position;
		}
		OverheadProjectilePickup pickup = sourceObject.GetComponent<OverheadProjectilePickup>();
		if (pickup != null)
		{
			pickup.spawnCooldown = 0f;
		}
		if (!string.IsNullOrEmpty(droppedSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(droppedSoundName, base.transform);
		}
		if (!string.IsNullOrEmpty(droppedEffectName))
		{
			NamedActionData.CreateAllActionEffects(base.gameObject, droppedEffectName, ActionEffectData.TriggerTime.Start, base.transform, false, Vector3.zero, Vector3.zero);
		}
		sourceObject = null;
		Object.Destroy(base.gameObject);
	}
}
