/*
 * Heals the attacking hero by a share of the weapon's damage on an unblocked hit. It does so only
 * when the hero is below max health. On a heal it also plays a sound and an effect at the weapon,
 * flashes the hero's color controllers white, and spawns an optional prefab under the hero. When
 * no heal happens, it returns false, so the proc's attempt count is left as it is.
 */
using UnityEngine;

public class LifestealWeaponProc : WeaponProc
{
	public GameObject playerEffectPrefab=null;
	/// <summary>
	/// Created in Awake and destroyed in OnDestroy, so they live as long as this component.
	/// </summary>
	private Transform sourceEffectTarget;
	private Transform targetEffectTarget;

	public float lifestealFactor = 1.0f;
	public string lifeStealSoundName = string.Empty;
	public string weaponEffectName = string.Empty;

	public override void Awake()
	{
		base.Awake();
		GameObject go = new GameObject("LifeStealSourceTarget");
		go.hideFlags = HideFlags.HideInHierarchy;
		sourceEffectTarget = go.transform;

		go = new GameObject("LifeStealTargetTarget");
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
			// For example, 20 damage with a factor of 0.25 heals 5.
			float healAmount = weapon.damage * lifestealFactor;
			bool procd = false;
			HeroBrain sourceBrain = source.GetComponent<HeroBrain>();
			if (sourceBrain != null)
			{
				// The only check is that health is below max before adding the heal, so this proc
				// itself does not cap the result.
				if (sourceBrain.Vitals.Health < sourceBrain.Vitals.maxHealth)
				{
					sourceBrain.Vitals.Health += healAmount;
					procd = true;
				}
			}

			// Also covers a source without a HeroBrain, which is never healed.
			if (!procd)
			{
				return false;
			}
			if ( string.IsNullOrEmpty(lifeStealSoundName) == false)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(lifeStealSoundName, transform);
			}
			if ( string.IsNullOrEmpty(weaponEffectName) == false)
			{
                NamedActionData.CreateAllActionEffects(
					base.gameObject,
					weaponEffectName,
					ActionEffectData.TriggerTime.Start,
					transform
				);
			}
			if (sourceBrain != null)
			{
				for (int i = 0; i < sourceBrain.colorControllers.Length; i++)
				{
					sourceBrain.colorControllers[i].Flash(Color.white, 0.2f);
				}
			}

			if (playerEffectPrefab != null)
			{
				// Parented with worldPositionStays false, then zeroed, so the effect sits at the
				// source's origin.
				GameObject go = (GameObject)GameObject.Instantiate(playerEffectPrefab, source.transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;

				PlayerLifestealEffect pmse = go.GetComponent<PlayerLifestealEffect>();
				// Gives the spawned effect the hero that was healed.
				pmse.sourceBrain = sourceBrain;
			}
		}

		return true;
	}
}
