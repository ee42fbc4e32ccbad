/*
 * A queued combat action that plays one given attack straight away, without approaching, and can
 * lunge toward the target partway through. The first Tick stops the enemy and starts the animation
 * at animStartTime. If the attack has a lunge distance or duration, that Tick also finds the Spine
 * track playing it. Later Ticks start the lunge once that track's time reaches lungeDelay, and the
 * action finishes when the animation stops.
 */
using UnityEngine;

public class SingleAttackAction : QueuedAction
{
	public const string Name = "SingleAttack";
	
	private EnemyBrain brain;
	private bool complete;
	private bool started;
	private bool lunge;
	private bool interruptWithDamage;
	private EnemyBrain.AttackActionData attackData;
	private Spine.TrackEntry attackTrack;
	
	/// <summary>
	/// interrupt decides whether OnDamaged ends the action.
	/// </summary>
	public SingleAttackAction(EnemyBrain parent, EnemyBrain.AttackActionData data, bool interrupt = true)
	{
		actionType = QueuedActionType.Combat;
		
		brain = parent;
		attackData = data;
		interruptWithDamage = interrupt;
	}
	
	public override string GetName()
	{
		return Name;
	}
	
	public override bool IsComplete()
	{
		return complete;
	}
	
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		// Do not allow interruption while attacking, just set complete to true immediately. (Set action IsComplete to true right away)
		// This must not be blocking or attacks will never get to be read.
		return !started;
	}
	
	public override void Interrupt()
	{
		// Go back to where you started, basically.
		brain.Destination = brain.transform.position;
		complete = true;
	}
	
	public override void Tick(float deltaTime)
	{
		if (brain.Target == null)
		{
			complete = true;
			if (attackData != null && attackData.attackZone != null)
			{
				attackData.attackZone.gameObject.SetActive(false);
			}
			return;
		}
		
		// The lunge needs the track found on the start tick and runs at most once, because lunge
		// is cleared when it fires.
		if (attackData != null && lunge && attackTrack != null && attackTrack.Time >= attackData.lungeDelay)
		{
			// Only lunge if not charged or charge is 0 or over chargeDuration
			if (!attackData.charged || attackData.chargeTime < 0 || attackData.chargeTime >= attackData.chargeDuration)
			{
				lunge = false;
				
				float dist = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
				
				// Within maxLungeDistance there is no lunge unless forceFullLunge is set.
				if (dist > attackData.maxLungeDistance || attackData.forceFullLunge)
				{
					// e.g. maxLungeDistance 2 and dist 3 give (3-2)/2 = 0.5, a 1-unit move; dist 4
					// or more gives the full 2 units.
					float fraction = Mathf.Clamp01((dist - attackData.maxLungeDistance) / attackData.maxLungeDistance);
					if (attackData.forceFullLunge)
					{
						fraction = 1;
					}
					
					Vector3 move = (brain.Direction < 0 ? -Vector3.right : Vector3.right) * attackData.maxLungeDistance * fraction;
					
					// The tween lasts lungeDuration, or 0.2 seconds when that is 0 or less.
					LeanTween.move(brain.gameObject, brain.CachedTransform.position + move, attackData.lungeDuration > 0 ? attackData.lungeDuration : 0.2f);
				}
			}
		}
		
		if (started)
		{
			if (!brain.enemyAnimation.IsPlaying(attackData.animName))
			{
				brain.CurrentAttackData = null;
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
				if (attackData.attackZone != null)
				{
					attackData.attackZone.gameObject.SetActive(false);
				}
				complete = true;
			}
		}
		else
		{			
			// Null attack data ends the action at once without playing anything.
			if (attackData == null)
			{
				// No attacks, just finish up (This means the brain had some problems).
				brain.CurrentAttackData = null;
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
				complete = true;
			}
			else
			{
				brain.StopMoving();
				
				brain.CurrentAttackData = attackData;
				
				// The Spine state's TimeScale is set to 1, so only the PlayOnce speed of
				// attackSpeed × AttackSpeedBonus scales the attack.
				brain.enemyAnimation.spineAnimation.state.TimeScale = 1.0f;
				brain.enemyAnimation.PlayOnce(
					attackData.animName,
					0.0f,
					attackData.attackSpeed * brain.AttackSpeedBonus,
					0.0f,
					attackData.animStartTime
				);
				
				brain.PlaySwipe(attackData);
				
				started = true;
				
				
				if (attackData != null)
				{
					// Should it lunge?
					if (attackData.maxLungeDistance > 0.0f || attackData.lungeDuration > 0.0f)
					{						
						lunge = true;

						// Find attack animation track.
						int i = 0;
						// Tracks are scanned from index 0 upward until one plays animName; the
						// loop has no upper bound, so it depends on PlayOnce having put that
						// animation on a track.
						while (attackTrack == null)
						{
							Spine.TrackEntry entry = brain.enemyAnimation.spineAnimation.state.GetCurrent(i);
							if (entry.Animation.Name == attackData.animName)
							{
								attackTrack = entry;
							}
							
							++i;
						}
					}
					
				}
			}
		}
	}
	
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
		// When enabled, a hit ends the action even mid-attack or mid-lunge.
		if (interruptWithDamage)
		{
			complete = true;
		}
	}
}
