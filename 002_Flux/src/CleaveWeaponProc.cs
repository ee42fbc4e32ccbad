/*
 * Runs a delayed secondary attack after a weapon proc, hitting nearby targets other than the one
 * just struck. OnProc starts DelayedProc, which waits for the end of the frame. It then records
 * the weapon's damage values, checks whether a critical hit procced this frame, places and
 * activates the cleave AttackZone, and spawns visual and ground effects. The zone then calls back
 * into OnAttackSuccess for hit effects and OnAttackDamageCallback to fill in damage. Hidden helper
 * transforms created in Awake are reused as effect anchors and destroyed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CleaveWeaponProc : WeaponProc
{
	/// <summary>
	/// Scales the recorded weapon damage for each cleave hit, e.g. 10 damage with a factor of 0.5
	/// deals 5.
	/// </summary>
	public float cleaveFactor = 1.0f;
	public AttackZone cleaveAttackZone = null;
	public string cleaveEffectName = string.Empty;
	public string groundEffectName = string.Empty;
	public string cleaveSoundName = string.Empty;
	public int groundEffectCount = 1;
	public float groundEffectOffset = 1.0f;
	public float groundEffectInterval = 0.1f;
	public float groundEffectIntervalOffset = 0.5f;

	/// <summary>
	/// Five hidden transforms, created in Awake, are lent out one per cleave hit as effect anchors.
	/// They sit in currentEffectTargets until the next proc returns them here.
	/// </summary>
	private List<Transform> effectTargetPool = new List<Transform>();
	private List<Transform> currentEffectTargets = new List<Transform>();
	/// <summary>
	/// Sources already handled by OnAttackSuccess during the current cleave. It is cleared at the
	/// start of each cleave so every target reacts only once.
	/// </summary>
	private List<GameObject> hitThisFrame = new List<GameObject>();

	/// <summary>
	/// Weapon values captured when the cleave fires. OnAttackDamageCallback reads them later, when
	/// the zone reports hits.
	/// </summary>
	private float lastDamage;
	private float lastKnockup;
	private float lastKnockback;
	private float lastHitStop;

	private Transform groundEffectTarget;
	
	private bool didCrit;
	
	private CriticalHitWeaponProc cachedCriticalHitProc;

	public override void Awake()
	{
		base.Awake();

		if (cleaveAttackZone != null)
		{
			// Removing the handler before adding it keeps a repeated Awake from subscribing twice.
			cleaveAttackZone.OnAttackSuccess -= OnAttackSuccess;
			cleaveAttackZone.OnAttackSuccess += OnAttackSuccess;
		
			cleaveAttackZone.AttackDamageCallback = OnAttackDamageCallback;
		}

		cachedCriticalHitProc = GetComponent<CriticalHitWeaponProc>();

		// With a pool of five, a single cleave can anchor at most five hit effects. Later hits in
		// the same cleave still get crit effects but no pooled hit effect.
		for (int i = 0; i < 5; i++)
		{
			GameObject go = new GameObject("CleaveEffectTarget"+i);
			go.hideFlags = HideFlags.HideInHierarchy;
			effectTargetPool.Add(go.transform);
		}

		if (groundEffectTarget == null)
		{
			GameObject go = new GameObject("CleaveGroundEffectTarget");
			go.hideFlags = HideFlags.HideInHierarchy;
			groundEffectTarget = go.transform;
		}
	}

	void OnDestroy()
	{
		for (int i = 0; i < effectTargetPool.Count; i++)
		{
			if (effectTargetPool[i] != null)
			{
				Object.Destroy(effectTargetPool[i].gameObject);
			}
		}
		for (int i = 0; i < currentEffectTargets.Count; i++)
		{
			if (currentEffectTargets[i] != null)
			{
				Object.Destroy(currentEffectTargets[i].gameObject);
			}
		}
		if (groundEffectTarget != null)
		{
			Object.Destroy(groundEffectTarget.gameObject);
		}
	}

	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		// Always returns true, so ProcOnHitWeapon clears this proc's attempt count whenever the
		// roll succeeds.
		StartCoroutine(DelayedProc(weapon, source, target, blocked, currentAction));
		
		return true;
	}

	private IEnumerator DelayedProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		// WaitForEndOfFrame resumes in the same frame. A critical hit proc that ran earlier in
		// this frame is therefore seen here, whatever order the procs were triggered in.
		yield return new WaitForEndOfFrame();

		// Returns the anchors lent out by the previous cleave before new hits draw from the pool.
		for (int i = 0; i < currentEffectTargets.Count; i++)
		{
			effectTargetPool.Add(currentEffectTargets[i]);
		}
		currentEffectTargets.Clear();
		
		lastDamage = weapon.damage;
		lastKnockup = weapon.knockup;
		lastKnockback = weapon.knockback;
		lastHitStop = weapon.enemyHitStop;

		didCrit = false;
		CriticalHitWeaponProc criticalHitProc = GetComponent<CriticalHitWeaponProc>();
		if (criticalHitProc != null)
		{
			// A crit only counts if it fired in this very frame. For example, 10 damage with
			// damageMuliplier 2 becomes 20 before cleaveFactor is applied.
			if (criticalHitProc.LastProcFrame == Time.frameCount)
			{
				lastDamage *= criticalHitProc.damageMuliplier;
				didCrit = true;
			}
		}
		
		Vector3 centerOffset = Vector3.zero;
		HeroBrain heroBrain = weapon.HoldingHero;
		Transform followTarget = (heroBrain == null) ? source.transform : heroBrain.centerOfMass.transform;
		Transform effectOrigin = (heroBrain == null) ? source.transform : heroBrain.animatedObject;
		// With a holding hero, its movement direction decides the facing. Otherwise the facing is
		// whether the target lies to the right of the source.
		bool facingRight = (heroBrain != null) ? heroBrain.characterController.CurrentDirection >= 0 : target.transform.position.x >= source.transform.position.x;
		if (heroBrain == null)
		{
			centerOffset += (Vector3.up * 1.5f);
		}

		Vector3 targetPos = followTarget.position + centerOffset;
		Vector3 pos = transform.TransformPoint(Vector3.zero);
		// Moves the zone along the weapon's own up axis by the vertical gap to the body center.
		// For example, with the weapon origin at y 1 and the center at y 2.5, the zone is pushed
		// 1.5 units along that axis.
		float factor = Mathf.Abs(targetPos.y - pos.y);
		pos = pos + (transform.rotation * (Vector3.up * factor));
		cleaveAttackZone.transform.position = pos;

		hitThisFrame.Clear();
		cleaveAttackZone.excludedSources.Clear();
		// Excluding the original target keeps the cleave from striking it a second time on top of
		// the normal hit.
		cleaveAttackZone.excludedSources.Add(target);
		cleaveAttackZone.Source = source.transform;
		cleaveAttackZone.gameObject.SetActive(true);
		cleaveAttackZone.StartCoroutine(cleaveAttackZone.DelayedDisable(1));

		if ( string.IsNullOrEmpty(cleaveEffectName) == false)
		{
			// Without a holding hero, the source transform anchors this effect and the ground loop.
			NamedActionData.CreateAllActionEffects(
				gameObject,
				cleaveEffectName,
				ActionEffectData.TriggerTime.Start,
				effectOrigin
				);
		}

		if ( string.IsNullOrEmpty(cleaveSoundName) == false )
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(cleaveSoundName, this.transform);
		}

		for (int i = 0; i < groundEffectCount; i++)
		{
			// Each ground effect steps further out in the facing direction. With offset 1.0 and
			// interval offset 0.5, the steps land at 1.0, 1.5 and 2.0 units.
			Vector3 testPos = effectOrigin.position + (facingRight ? Vector3.right : -Vector3.right) * (groundEffectOffset + groundEffectIntervalOffset * i);
			Vector3 foundPos = Vector3.zero;

			// An effect is spawned only where a nearby nav position is found within 0.5. The wait
			// below still runs when none is found, so the spacing in time stays the same.
			if (NavUtils.GetNearestPosition(testPos, 0.5f, int.MaxValue, out foundPos))
			{
				groundEffectTarget.position = foundPos;
				groundEffectTarget.rotation = effectOrigin.rotation;
				
				NamedActionData.CreateAllActionEffects(
					gameObject,
					groundEffectName,
					ActionEffectData.TriggerTime.Start,
					groundEffectTarget
				);
			}

			yield return new WaitForSeconds(groundEffectInterval);
		}
	}
	
	public void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		if (hitThisFrame.Contains(source))
			return;

		hitThisFrame.Add(source);

		if (effectTargetPool.Count > 0)
		{
			Transform effectTarget = effectTargetPool[0];
			effectTargetPool.RemoveAt(0);
			currentEffectTargets.Add(effectTarget);

			Vector3 centerOffset = Vector3.zero;
			CenterOfMass centerOfMass = null;
			if (damageZone != null && damageZone.CachedEnemyBrain != null)
			{
				centerOfMass = damageZone.CachedEnemyBrain.CenterOfMass;
			}
			else
			{
				centerOfMass = source.GetComponentInChildren<CenterOfMass>();
			}
			// Falls back to the root transform raised by 1.5 when no CenterOfMass exists,
			// approximating the body center.
			Transform targetTarget = (centerOfMass == null) ? source.transform : (centerOfMass.transform);
			if (centerOfMass == null)
			{
				centerOffset += (Vector3.up * 1.5f);
			}
			effectTarget.position = targetTarget.position + centerOffset;

			CustomActionData.CreateAllActionEffects(
				base.gameObject,
				CustomActionData.ActionDataType.Attack1,
				ActionEffectData.TriggerTime.Start,
				effectTarget);
		}

		if (didCrit)
		{
			if (cachedCriticalHitProc != null)
			{
				if (string.IsNullOrEmpty(cachedCriticalHitProc.effectName) == false)
				{
					NamedActionData.CreateAllActionEffects(
						base.gameObject,
						cachedCriticalHitProc.effectName,
						ActionEffectData.TriggerTime.Start,
						source.transform
					);
				}
			}
		}
	}

	public void OnAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData)
	{
		damageData.baseDamage = lastDamage * cleaveFactor;
		// Knockback pushes away from the weapon along x. Stun, shake and knockup delay are
		// switched off for cleave hits.
		damageData.force = ((target.transform.position.x > transform.position.x) ? Vector3.right : -Vector3.right) * lastKnockback;
		damageData.stunTime = 0f;
		damageData.knockup = lastKnockup;
		damageData.shake = false;
		damageData.useKnockupDelay = false;
		damageData.hitStopDuration = lastHitStop;
	}
}
