/*
 * Runs one enemy attack action, called once per frame through Tick, in two phases. Before the
 * attack starts, the enemy moves to a spot beside its target until it is in range and a random
 * reaction delay has run out; when it is not following the target, it attacks at once. If it has
 * not started after MaxTime seconds, the action gives up. Once started, StartAttack plays the
 * animation for the next "attackN" entry, and OnAttackSuccess raises attackNumber so that a hit
 * chains into the next entry when the animation ends. An optional lunge push fires during the
 * swing, and damage, loss of target, grappling or knockdown end the action.
 */
using UnityEngine;
using System;

public class AttackAction : QueuedAction
{
	public const string Name = "Attack";

	/// <summary>
	/// Seconds the approach may last before the action completes without attacking. After the
	/// attack starts, approachTime keeps growing but no longer matters.
	/// </summary>
	public const float MaxTime = 3.0f;
	/// <summary>
	/// Bounds in seconds of the random delay between entering range and attacking. StartAttack also
	/// stops movement for MaxReactionTime.
	/// </summary>
	public const float MinReactionTime = 0.05f;
	public const float MaxReactionTime = 0.25f;

	protected EnemyBrain brain;
	protected bool complete = false;
	protected bool started = false;
	protected bool hasHit = false;
	protected string animName = string.Empty;
	protected float approachTime = 0.0f;
	protected float reactionTime = 0.0f;
	/// <summary>
	/// Extra x range added to the in-range check. Nothing in this class assigns it, so it is zero
	/// here.
	/// </summary>
	protected float attackDistanceFudgeFactor;
	/// <summary>
	/// Counts hits landed in this chain. StartAttack looks up "attack" plus attackNumber + 1, so 0
	/// selects "attack1".
	/// </summary>
	protected int attackNumber = 0;
	/// <summary>
	/// Side of the target to approach from: 0 until first chosen, then -1 or 1 for the rest of the
	/// action.
	/// </summary>
	protected int randomSide = 0;
	protected EnemyBrain.AttackActionData attackData;
	protected bool facePlayer = true;
	protected bool followPlayer = false;
	/// <summary>
	/// Armed by StartAttack when the attack has a lunge distance, and cleared once the lunge
	/// condition is met, so the push is tried at most once per swing.
	/// </summary>
	protected bool lunge = false;
	/// <summary>
	/// Spine track playing the current attack animation. Its Time is compared with lungeDelay.
	/// </summary>
	protected Spine.TrackEntry attackTrack;
	
	public AttackAction(EnemyBrain parent, bool followPlayer = true, bool facePlayer = true)
	{
		actionType = QueuedActionType.Combat;

		brain = parent;
		approachTime = 0.0f;
		attackNumber = 0;

		reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
		// Loaded up front so the range checks made before StartAttack can use the first attack's
		// maxAttackDistanceX.
		attackData = parent.FindAttackActionData("attack1");

		this.followPlayer = followPlayer;
		this.facePlayer = facePlayer;
	}

	/// <summary>
	/// Swaps the attack data and re-arms the lunge, but only when the new data has a lunge distance
	/// and a track was already found by StartAttack.
	/// </summary>
	public void ForceResetLunge(EnemyBrain.AttackActionData newData)
	{
		attackData = newData;
		if (attackData != null && attackData.maxLungeDistance > 0 && attackTrack != null)
			lunge = true;
	}

	public override string GetName()
	{
		return Name;
	}

	public override bool IsComplete()
	{
		return complete;
	}

	/// <summary>
	/// Any action type or name may interrupt this one.
	/// </summary>
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		return true;
	}

	public override void Interrupt()
	{
	}

	public override void Tick(float deltaTime)
	{
		// These conditions end the action immediately and hide the attack zone.
		if (brain.Target == null || brain.IsGrappling || brain.IsKnockedDown)
		{
			complete = true;
			if (attackData != null && attackData.attackZone != null)
				attackData.attackZone.gameObject.SetActive(false);
			return;
		}

		approachTime += deltaTime;
		// Only the approach is time-limited. A started attack runs until its animation ends.
		if (approachTime >= MaxTime && !started)
		{
			complete = true;
			brain.CurrentAttackData = null;
			return;
		}

		if (started)
		{
			// The animation ending marks the end of one swing in the chain.
			if (!brain.enemyAnimation.IsPlaying(animName))
			{
				// With 3 entries, a hit on attack1 makes attackNumber 1, so attack2 plays. After
				// hits on attack2 and attack3 it reaches 3, which is not below 3, so the chain
				// ends.
				if (hasHit && attackNumber < brain.GetAttackDataLength())
					StartAttack();
				else
				{
					brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
					if (attackData != null && attackData.attackZone != null)
						attackData.attackZone.gameObject.SetActive(false);
					complete = true;
				}
			}
			else if (attackData != null && lunge && attackTrack != null && attackTrack.Time >= attackData.lungeDelay)
			{
				// A charged attack lunges only after charging: either chargeTime has reached
				// chargeDuration or chargeTime is negative. Until then lunge stays armed and this
				// check repeats every frame.
				if (!attackData.charged || attackData.chargeTime < 0 || attackData.chargeTime >= attackData.chargeDuration)
				{
					lunge = false;
					float xDifference = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
					if (xDifference > attackData.maxLungeDistance || followPlayer == false || attackData.forceFullLunge)
					{
						// Scales the lunge by how far past maxLungeDistance the target is, as a
						// fraction of it, clamped to 0..1. With maxLungeDistance 2, xDifference 3
						// gives (3-2)/2 = 0.5, a 1-unit lunge, while xDifference 5 clamps to 1, a
						// 2-unit lunge. If the target is within range while not following, the
						// ratio clamps to 0.
						float lungeRatio = Mathf.Clamp01((xDifference - attackData.maxLungeDistance) / attackData.maxLungeDistance);
						if (attackData.forceFullLunge)
							lungeRatio = 1.0f;

						// Defaults to 0.2 s and is shortened by attackSpeed. A zero attackSpeed
						// counts as 1, as in StartAttack.
						float lungeDuration = ((attackData.lungeDuration > 0) ? attackData.lungeDuration : 0.2f) / ((attackData.attackSpeed > 0) ? attackData.attackSpeed : 1.0f);
						// Speed is distance over duration, so 1 unit in 0.2 s is 5 units per
						// second. It is negated when brain.Direction is negative.
						float speed = (attackData.maxLungeDistance * lungeRatio) / lungeDuration;
						if (brain.Direction < 0)
							speed = -speed;
						brain.ForcePush(speed, lungeDuration);
					}
				}
			}
		}
		else if (followPlayer)
		{
			float zDifference = Mathf.Abs(brain.CachedTransform.position.z - brain.Target.position.z);
			float xDifference = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);			
			// Uses the larger of the attack's and the brain's x range, so attack data can widen
			// the range but not narrow it.
			float maxAttackDistanceX = (attackData == null) ? brain.MaxAttackDistanceX : attackData.maxAttackDistanceX;
			maxAttackDistanceX = Mathf.Max(maxAttackDistanceX, brain.MaxAttackDistanceX);
			if (zDifference <= brain.maxAttackDistanceZ && xDifference <= maxAttackDistanceX + attackDistanceFudgeFactor)
			{
				// The reaction delay counts down only while in range, using TimeUtils.deltaTime
				// instead of the argument. The brain must also have no pause time left.
				reactionTime -= TimeUtils.deltaTime;
				if (reactionTime <= 0 && brain.pauseTime <= 0)
					StartAttack();
			}
			else
			{
				Vector3 destination = Vector3.zero;
				// When far off on both axes, the spot is on the enemy's current side of the
				// target, 0.75 of the x range away. Otherwise a random side is picked once and
				// kept.
				if (xDifference >= 2.0f && zDifference > brain.maxAttackDistanceZ)
				{
					if (brain.CachedTransform.position.x < brain.Target.position.x)
						destination = brain.Target.position - (Vector3.right * maxAttackDistanceX * 0.75f);
					else
						destination = brain.Target.position + (Vector3.right * maxAttackDistanceX * 0.75f);
				}
				else
				{
					if (randomSide == 0)
					{
						if (UnityEngine.Random.value < 0.5f)
							randomSide = -1;
						else
							randomSide = 1;
					}

					if (randomSide < 0)
						destination = brain.Target.position - (Vector3.right * maxAttackDistanceX * 0.75f);
					else
						destination = brain.Target.position + (Vector3.right * maxAttackDistanceX * 0.75f);
				}

				// A waypoint is requested only when the spot moved more than 0.1 from the current
				// destination. If the brain rejects it, a quarter-range spot on the near side is
				// tried, then one on the far side.
				if (Vector3.Distance(destination, brain.Destination) > 0.1f && !brain.SetWaypoint(destination))
				{
					if (brain.CachedTransform.position.x < brain.Target.position.x)
						destination = brain.Target.position - (Vector3.right * maxAttackDistanceX * 0.25f);
					else
						destination = brain.Target.position + (Vector3.right * maxAttackDistanceX * 0.25f);
					if (!brain.SetWaypoint(destination))
					{
						if (brain.CachedTransform.position.x < brain.Target.position.x)
							destination = brain.Target.position + (Vector3.right * maxAttackDistanceX * 0.25f); 
						else
							destination = brain.Target.position - (Vector3.right * maxAttackDistanceX * 0.25f);
						brain.SetWaypoint(destination);
					}
				}
			}
		}
		else
		{
			// When not following, the attack starts at once, with no range check or reaction
			// delay.
			StartAttack();
		}
	}

	/// <summary>
	/// A hit during the swing stops the animation and ends the action. Damage during the approach
	/// is ignored here.
	/// </summary>
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
		if (started && brain.enemyAnimation.IsPlaying(animName))
		{
			brain.enemyAnimation.Stop(animName);
			if (attackData != null && attackData.attackZone != null)
				attackData.attackZone.gameObject.SetActive(false);
			complete = true;
		}
	}

	/// <summary>
	/// The raised attackNumber selects the next entry once the current animation finishes.
	/// </summary>
	public override void OnAttackSuccess(GameObject target)
	{
		attackNumber++;
		hasHit = true;
	}

	protected virtual void StartAttack()
	{
		// A missing entry, or a pounce check that fails, ends the chain and resets the round
		// timer.
		attackData = brain.FindAttackActionData("attack" + (attackNumber + 1));
		if (attackData == null || (attackData.checkCanPounce && !brain.CanPounce()))
		{
			brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
			complete = true;
			return;
		}

		animName = attackData.animName;
		brain.CurrentAttackData = attackData;

		brain.StopMoving(MaxReactionTime);
		if (facePlayer)
		{
			// Faces the target on a chain's first attack, and on later ones only when
			// TurnReactionTime is not positive.
			if (attackNumber == 0 || brain.TurnReactionTime <= 0)
				brain.FaceTarget();
		}
        
		// Playback rate is attackSpeed, with a non-positive value counting as 1, times the brain's
		// AttackSpeedBonus.
		brain.enemyAnimation.PlayOnce(animName, 0.0f, ((attackData.attackSpeed > 0) ? attackData.attackSpeed : 1.0f) * brain.AttackSpeedBonus, 0.0f, attackData.animStartTime);
		brain.PlaySwipe(attackData);

		started = true;
		// Cleared so that only a hit on the swing just started can chain.
		hasHit = false;

		reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);

		attackTrack = null;
		if (attackData != null && attackData.maxLungeDistance > 0)
		{
			lunge = true;
			int trackID = 0;
			// Scans Spine tracks upward from 0 and ends only when a track playing this attack's
			// animation is found.
			while (attackTrack == null)
			{
				Spine.TrackEntry track = brain.enemyAnimation.spineAnimation.state.GetCurrent(trackID);
				if (track.Animation.Name == attackData.animName)
					attackTrack = track;
				trackID++;
			}
		}
	}
}
