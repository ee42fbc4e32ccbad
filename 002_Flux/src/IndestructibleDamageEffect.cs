using UnityEngine;

/// <summary>
/// DamageEffect MonoBehaviour added to an indestructible to trigger effects when damage is recorded.
/// </summary>
public class IndestructibleDamageEffect : IndestructibleDamageListener
{
	public Transform effectRoot;
	public string effectName = string.Empty;

	public override void OnHit(GameObject source, DamageData damageData)
	{
		// Effects are placed at effectRoot, or at this object when effectRoot is not set.
		NamedActionData.CreateAllActionEffects(gameObject, effectName, ActionEffectData.TriggerTime.Start, effectRoot == null ? transform : effectRoot, false, new Vector3(), new Vector3(), true);
	}
}
