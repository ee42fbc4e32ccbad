/*
 * Sequencer events that spawn action effects on the target. Each one picks an effect root. When
 * overrideEffectRoot is set, it uses the effectRoot field. Otherwise it uses the target's
 * HeroBrain animatedObject, then its EnemyBrain animatedObject, and falls back to effectRoot when
 * the target has neither. The named variant passes an effect name to NamedActionData and the
 * custom variant passes an action type to CustomActionData, both with the trigger time, offset and
 * rotation. The named variant also draws its spawn point in the editor.
 */
using WellFired;
using UnityEngine;

[USequencerEvent("Graphics/Play Named Effect"), USequencerFriendlyName("Play Named Effect")]
public class PlayNamedEffectSequenceEvent : PlayerTargetSequenceEvent
{
	public ActionEffectData.TriggerTime triggerTime;
	public bool overrideEffectRoot;
	public Transform effectRoot;
	
	public string effectName = string.Empty;
	public Vector3 rotation = Vector3.zero;
	public Vector3 offset = Vector3.zero;
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			GameObject target = GetTarget();
			if (target != null)
			{
				Transform effectRt = effectRoot;
				// Hero is checked before enemy, so a target that carries both uses the hero's
				// animated object.
				if (!overrideEffectRoot)
				{
					HeroBrain hero = target.GetComponent<HeroBrain>();
					if (hero != null)
					{
						effectRt = hero.animatedObject;
					}
					else
					{
						EnemyBrain enemy = target.GetComponent<EnemyBrain>();
						if (enemy != null)
						{
							effectRt = enemy.animatedObject;
						}
					}
				}
				NamedActionData.CreateAllActionEffects(target, effectName, triggerTime, effectRt, false, offset, rotation);
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
	
	/// <summary>
	/// Repeats the root choice from FireEvent to preview placement. It draws a white sphere of
	/// radius 0.5 at the root position plus the offset rotated into the root's frame. It also draws
	/// a red line of length 1 along the root's right axis, turned by the rotation angles.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			Transform effectRt = effectRoot;
			if (!overrideEffectRoot)
			{
				HeroBrain hero = target.GetComponent<HeroBrain>();
				if (hero != null)
				{
					effectRt = hero.animatedObject;
				}
				else
				{
					EnemyBrain enemy = target.GetComponent<EnemyBrain>();
					if (enemy != null)
					{
						effectRt = enemy.animatedObject;
					}
				}
			}
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(effectRt.position + effectRt.rotation * offset, 0.5f);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(effectRt.position + effectRt.rotation * offset, effectRt.position + effectRt.rotation * offset + (Quaternion.Euler(rotation) * effectRt.rotation * Vector3.right));
		}
	}
}

[USequencerEvent("Graphics/Play Custom Effect"), USequencerFriendlyName("Play Custom Effect")]
public class PlayCustomEffectSequenceEvent : PlayerTargetSequenceEvent
{
	public ActionEffectData.TriggerTime triggerTime;
	public bool overrideEffectRoot;
	public Transform effectRoot;
	
	public CustomActionData.ActionDataType actionType = CustomActionData.ActionDataType.Attack1;
	public Vector3 rotation = Vector3.zero;
	public Vector3 offset = Vector3.zero;
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			GameObject target = GetTarget();
			if (target != null)
			{
				Transform effectRt = effectRoot;
				if (!overrideEffectRoot)
				{
					HeroBrain hero = target.GetComponent<HeroBrain>();
					if (hero != null)
					{
						effectRt = hero.animatedObject;
					}
					else
					{
						EnemyBrain enemy = target.GetComponent<EnemyBrain>();
						if (enemy != null)
						{
							effectRt = enemy.animatedObject;
						}
					}
				}
				CustomActionData.CreateAllActionEffects(target, actionType, triggerTime, effectRt, offset, rotation);
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}
