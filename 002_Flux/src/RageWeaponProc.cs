/*
 * Adds rage to the attacking hero on an unblocked hit, scaled by the weapon's damage. This happens
 * only while rage is below max. On success it plays a sound, places effects at the source and
 * target positions through hidden anchor transforms, and spawns an optional prefab under the
 * source. Otherwise it returns false, leaving the proc's attempt count unchanged.
 */
using UnityEngine;

public class RageWeaponProc : WeaponProc
{
	public GameObject playerEffectPrefab = null;
	/// <summary>
	/// Hidden anchors created in Awake and destroyed in OnDestroy. Each is repositioned before its
	/// effect is spawned.
	/// </summary>
	private Transform sourceEffectTarget;
	private Transform targetEffectTarget;
	
	public float rageFactor = 1.0f;
	public string rageSoundName = string.Empty;
	public string sourceEffectName = string.Empty;
	public string targetEffectName = string.Empty;

	public override void Awake()
	{
		base.Awake();
		GameObject go = new GameObject("RageSourceTarget");
		go.hideFlags = HideFlags.HideInHierarchy;
		sourceEffectTarget = go.transform;
		
		go = new GameObject("RageTargetTarget");
		go.hideFlags = HideFlags.HideInHierarchy;
		targetEffectTarget = go.transform;
	}

	void OnDestroy()
	{
		if (sourceEffectTarget != null)
		{
			Object.Destroy(sourceEffectTarget.gameObject);
		}
		if (targetEffectTarget != null)
		{
			Object.Destroy(targetEffectTarget.gameObject);
		}
	}

	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		if (!blocked)
		{
			bool procd = false;
			HeroBrain sourceBrain = source.GetComponent<HeroBrain>();
			if (sourceBrain != null)
			{
				// The only check is that rage is below max, so one hit can push past it. For
				// example, rage 95 of 100 plus 10 damage times 1.0 gives 105.
				if (sourceBrain.Vitals.Rage < sourceBrain.Vitals.maxRage)
				{
					sourceBrain.Vitals.Rage += weapon.damage * rageFactor;
					procd = true;
				}
			}

			// Also covers a source without a HeroBrain, which gains no rage.
			if (!procd)
			{
				return false;
			}
			if ( string.IsNullOrEmpty(rageSoundName) == false)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(rageSoundName, transform);
			}
			if (string.IsNullOrEmpty(sourceEffectName) == false)
			{
				sourceEffectTarget.position = source.transform.position;
                NamedActionData.CreateAllActionEffects(
					base.gameObject,
					sourceEffectName,
					ActionEffectData.TriggerTime.Start,
					sourceEffectTarget
				);
			}
			if (string.IsNullOrEmpty(targetEffectName) == false)
			{
				// The anchor takes the target's position at hit time, not its rotation.
				targetEffectTarget.position = target.transform.position;
                NamedActionData.CreateAllActionEffects(
					base.gameObject,
					targetEffectName,
					ActionEffectData.TriggerTime.Start,
					targetEffectTarget
				);
			}
			
			if (playerEffectPrefab != null)
			{
				// Parented with worldPositionStays false and then zeroed, so the effect follows
				// the source.
				GameObject go = (GameObject)GameObject.Instantiate(playerEffectPrefab, source.transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
			}
		}

		return true;
	}
}
