/*
 * Makes the boss line up with its target, optionally taunt, and then rush in a straight or
 * clamped-diagonal line to a destination checked against the navmesh. Tick runs a four-state
 * machine (Moving, Taunting, Starting, Charging) and moves at most one state forward per call.
 * OnDamaged can flag a fall when the boss is struck from behind mid-rush, and Tick then cuts the
 * charge short. Each exit Tick takes after the rush has begun stops both sounds, disables the
 * attack zone and sends ResetRoundTimer and OnChargeComplete to the brain. Interruption is allowed
 * only while still moving.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ArthalChargeAction : QueuedAction
{
    public const string Name = "ArthalCharge";
    /// <summary>
    /// States are only ever entered in the declared order; no step returns to an earlier state.
    /// </summary>
    enum ActionState
    {
        Moving,
        Taunting,
        Starting,
        Charging,
    }

    ArthalBrain brain;
    bool complete;
    /// <summary>
    /// Set by OnAttackSuccess when an object tagged Player, other than the boss itself, is hit.
    /// </summary>
    bool hasHit;
    /// <summary>
    /// Set by OnDamaged on a hit from behind during the rush. Tick then ends the charge and passes
    /// the value to OnChargeComplete.
    /// </summary>
    bool falling;
    bool chargeDiagonally;
    bool playTaunt;
    /// <summary>
    /// Serves two limits: time spent lining up in Moving (currentTime) and time spent rushing in
    /// Charging (chargingTime).
    /// </summary>
    float maxWaitTime;

    /// <summary>
    /// Filled from Charge when the taunt step ends; the rush moves toward this point.
    /// </summary>
    Vector3 chargeDest = Vector3.zero;
    float currentTime;
    float chargingTime;
    ActionState currentState;

    /// <summary>
    /// Handles are kept so the sounds can be stopped on any exit, and are nulled after stopping so
    /// they are never stopped twice.
    /// </summary>
    PlaySoundResult rushSoundRslt;
    PlaySoundResult voiceSoundRslt;

    public ArthalChargeAction(ArthalBrain parent, float maxTime = 5, bool canChargeDiagonal = false, bool playTauntAnimation = false)
    {
        actionType = QueuedActionType.Combat;
        brain = parent;
        maxWaitTime = maxTime;
        chargeDiagonally = canChargeDiagonal;
        playTaunt = playTauntAnimation;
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
    /// The incoming action's type and name are ignored; only the current state decides.
    /// </summary>
    public override bool CanInterrupt(QueuedActionType actionType, string actionName)
    {
        return currentState == ActionState.Moving;
    }

    /// <summary>
    /// Halts pathing by setting the destination to the current spot. Sounds and the attack zone are
    /// first set in the Taunting step, so nothing else is undone here.
    /// </summary>
    public override void Interrupt()
    {
        brain.Destination = brain.transform.position;
        complete = true;
    }

    public override void Tick(float deltaTime)
    {
        // A dazed or dead boss, or one with no target, ends the action on the spot. Once the rush
        // has started, sounds and the attack zone are cleaned up on this path first.
        if(brain.IsDazed || brain.Vitals.IsDead || brain.Target == null)
        {
            if(currentState == ActionState.Starting || currentState == ActionState.Charging)
            {
                if(rushSoundRslt != null)
                {
                    rushSoundRslt.ActingVariation.Stop();
                    rushSoundRslt = null;
                }
                if(voiceSoundRslt != null)
                {
                    voiceSoundRslt.ActingVariation.Stop();
                    voiceSoundRslt = null;
                }
                if(brain.CurrentAttackData != null)
                {
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
                    brain.CurrentAttackData = null;
                }
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                brain.SendMessage("OnChargeComplete", falling, SendMessageOptions.DontRequireReceiver);
            }
            complete = true;
            return;
        }

        if(currentState == ActionState.Moving)
        {
            // Distances are measured per axis, so depth (Z) and horizontal (X) range can be
            // checked separately.
            float distZ = Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
            float distX = Mathf.Abs(brain.transform.position.x - brain.Target.position.x);

            currentTime += deltaTime;

            // Here the wait limit counts time spent lining up. If the boss cannot get into range
            // within maxWaitTime, the charge is dropped without rushing.
            if(currentTime >= maxWaitTime)
            {
                complete = true;
                return;
            }

            // A diagonal charge skips the depth check. With maxAttackDistanceZ 1 and the boss 3
            // units off in Z, a straight charge keeps moving, but a diagonal one starts once X is
            // in range. X uses the charge data's limit, while Z uses the brain's.
            if((distZ <= brain.maxAttackDistanceZ || chargeDiagonally) && distX <= brain.ChargeActionData.maxAttackDistanceX)
            {
                brain.StopMoving();
                brain.FaceTarget();
                // Facing is locked toward the target for the charge and is not turned back on in
                // this action.
                brain.alwaysFaceTarget = false;
                if(playTaunt)
                {
                    brain.enemyAnimation.PlayOnce(brain.tauntAnimName, 0.0f, brain.tauntAnimSpeed, 0.0f, 0);
                }
                // Taunting is entered even without a taunt. With no animation playing, the next
                // tick goes straight on to picking the charge destination.
                currentState = ActionState.Taunting;
            }
            else
            {
                // The approach point is 1.5 × chargeMinDistance from the target, on the boss's
                // side. For example, with the target at x 10, chargeMinDistance 4 and the boss at
                // x 2, the point is x 4.
                Vector3 targetPos = Vector3.zero;
                if(brain.transform.position.x < brain.Target.position.x)
                {
                    targetPos = brain.Target.position - (Vector3.right * brain.chargeMinDistance * 1.5f);
                }
                else
                {
                    targetPos = brain.Target.position + (Vector3.right * brain.chargeMinDistance * 1.5f);
                }

                // bounds.x is the left limit and bounds.y the right, so the approach point stays
                // inside the camera view.
                if(CameraSystem.Instance != null)
                {
                    var bounds = CameraSystem.Instance.GetCameraBounds();
                    if(targetPos.x < bounds.x) targetPos.x = bounds.x;
                    else if(targetPos.x > bounds.y) targetPos.x = bounds.y;
                }

                var hitPos = Vector3.zero;
                // When no valid path point lies within 5 units, the boss stops and keeps trying
                // each tick until maxWaitTime runs out.
                if(NavUtils.FindValidPathPosition(brain.transform.position, targetPos, int.MaxValue, 5f, out hitPos))
                {
                    brain.Destination = hitPos;
                }
                else
                {
                    brain.StopMoving();
                }
            }
        }
        else if(currentState == ActionState.Taunting)
        {
            if(!brain.enemyAnimation.IsPlaying(brain.tauntAnimName))
            {
                Vector3 dest;
                // A failed destination search ends the action here, before any sound, effect or
                // attack data is set.
                if(Charge(brain.chargeMaxDistance, brain.chargeMinDistance, out dest))
                {
                    chargeDest = dest;

                    // The attack data is assigned now, but its zone is switched on only in
                    // Charging, after 0.1 s of movement.
                    brain.CurrentAttackData = brain.ChargeActionData;
                    if(!string.IsNullOrEmpty(brain.chargeStartAnimName))
                        brain.enemyAnimation.PlayOnce(brain.chargeStartAnimName, 0.0f, 1.5f, 0.0f, 0);
                    NamedActionData.CreateAllActionEffects(this.brain.gameObject, "chargeup", ActionEffectData.TriggerTime.Start, this.brain.animatedObject, false, new Vector3(), new Vector3(), true);
                    if(!string.IsNullOrEmpty(brain.chargeRushSoundName))
                    {
                        rushSoundRslt = MasterAudio.PlaySound3DFollowTransform(brain.chargeRushSoundName, brain.transform);
                    }
                    if(!string.IsNullOrEmpty(brain.chargeVoiceName))
                    {
                        voiceSoundRslt = MasterAudio.PlaySound3DFollowTransform(brain.chargeVoiceName, brain.transform);
                    }
                    currentState = ActionState.Starting;
                }
                else
                {
                    complete = true;
                }
            }
            else
            {
                brain.StopMoving();
            }
        }
        else if(currentState == ActionState.Starting)
        {
            // The short move lock is renewed on each tick while the start animation plays. With no
            // start animation name, Charging begins on the next tick.
            if(!string.IsNullOrEmpty(brain.chargeStartAnimName) && brain.enemyAnimation.IsPlaying(brain.chargeStartAnimName))
            {
                brain.SetMoveLock(0.033f);
            }
            else
            {
                currentState = ActionState.Charging;
            }
        }
        else if(currentState == ActionState.Charging)
        {
            // The move lock lasts about one frame (0.033 s), so it must be renewed on every
            // Charging tick.
            brain.SetMoveLock(0.033f);
            // OnDamaged sets falling only once chargingTime is at least 0.25, so this test passes
            // on the first tick after the back hit. True is sent directly as the fall flag.
            if(falling && chargingTime >= 0.25f)
            {
                Debug.Log("Charge is ending early");
                if(rushSoundRslt != null)
                {
                    rushSoundRslt.ActingVariation.Stop();
                    rushSoundRslt = null;
                }
                if(voiceSoundRslt != null)
                {
                    voiceSoundRslt.ActingVariation.Stop();
                    voiceSoundRslt = null;
                }
                if(brain.CurrentAttackData != null)
                {
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
                    brain.CurrentAttackData = null;
                }
                brain.enemyAnimation.ForceLooped();
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                brain.SendMessage("OnChargeComplete", true, SendMessageOptions.DontRequireReceiver);
                brain.StopMoving();
                complete = true;
            }
            // The rush also ends when still short of chargeDest after maxWaitTime of rushing.
            else if(Vector3.Distance(brain.transform.position, chargeDest) <= 0.1f || chargingTime >= maxWaitTime)
            {
                // A reach tolerance of 0.1 units is used because the last step snaps exactly onto
                // chargeDest.
                if(rushSoundRslt != null)
                {
                    rushSoundRslt.ActingVariation.Stop();
                    rushSoundRslt = null;
                }
                if(voiceSoundRslt != null)
                {
                    voiceSoundRslt.ActingVariation.Stop();
                    voiceSoundRslt = null;
                }
                if(brain.CurrentAttackData != null)
                {
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
                    brain.CurrentAttackData = null;
                }
                brain.enemyAnimation.ForceLooped();
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                brain.SendMessage("OnChargeComplete", falling, SendMessageOptions.DontRequireReceiver);
                brain.StopMoving();
                complete = true;
            }
            else
            {
                // chargingTime advances only on ticks that move, so the 0.1 s and 0.25 s gates
                // count rushing time.
                chargingTime += deltaTime;
                var oldPos = brain.transform.position;
                var distMove = brain.chargeSpeed * deltaTime;
                var distLeft = Vector3.Distance(brain.transform.position, chargeDest);

                // The last step snaps onto chargeDest instead of overshooting. For example, with
                // chargeSpeed 20 and deltaTime 0.05, distMove is 1. When 0.8 units are left, the
                // boss warps to the end.
                if(distMove >= distLeft)
                {
                    if(brain.NavAgent != null)
                    {
                        brain.NavAgent.Warp(chargeDest);
                    }
                    else
                    {
                        brain.transform.position = chargeDest;
                    }
                }
                else
                {
                    // With a NavAgent, Move applies the offset through the agent; otherwise the
                    // transform is shifted directly.
                    var dest = (chargeDest - brain.transform.position).normalized;
                    if(brain.NavAgent != null)
                    {
                        brain.NavAgent.Move(dest * distMove);
                    }
                    else
                    {
                        brain.transform.position += dest * distMove;
                    }
                }
                // Speed is the larger of the X or Z displacement per second, ignoring Y. Moving
                // 0.6 in X and 0.2 in Z over 0.05 s gives 12. A zero deltaTime yields 0 instead of
                // dividing by zero.
                brain.Speed = (deltaTime > 0) ? Mathf.Max(Mathf.Abs(brain.transform.position.x - oldPos.x), Mathf.Abs(brain.transform.position.z - oldPos.z)) / deltaTime : 0;

                if(brain.Speed > 0 && !string.IsNullOrEmpty(brain.chargeAnimName) && !brain.enemyAnimation.IsPlaying(brain.chargeAnimName))
                {
                    brain.enemyAnimation.PlayOnce(brain.chargeAnimName, 0.0f, 1.0f, 0.0f, 0);
                }

                // The zone is switched on once, after 0.1 s of movement. A back hit clears
                // CurrentAttackData, so it cannot come back on after a fall.
                if(brain.Speed > 0 && brain.CurrentAttackData != null
                    && !brain.CurrentAttackData.attackZone.gameObject.activeSelf && chargingTime >= 0.1f)
                {
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(true);
                }
            }
        }
    }

    public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
    {
        // A back hit counts only mid-rush, from another object, once, and after 0.25 s of
        // charging.
        if(currentState == ActionState.Charging && source != brain.gameObject && !falling && chargingTime >= 0.25f)
        {
            // dir is +1 when the source is to the right and −1 otherwise, with equal X counting as
            // left. A dir that differs from brain.Direction means the hit came from behind. For
            // example, a boss facing +1 that is struck from a lower X gets dir −1.
            var dir = source.transform.position.x > brain.transform.position.x ? 1 : -1;
            if(brain.Direction != dir)
            {
                if(brain.CurrentAttackData != null)
                {
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
                    brain.CurrentAttackData = null;
                }
                var hero = source.GetComponent<HeroBrain>();
                if(hero != null)
                {
                    // A hero attacker gets its projectile paused for 0.25 s.
                    hero.OnProjectilePause(0.25f);
                }
                Debug.Log("Hit arthal in back!");
                falling = true;
            }
        }
    }

    public override void OnAttackSuccess(GameObject target)
    {
        if(target != brain.gameObject && target.CompareTag("Player"))
        {
            hasHit = true;
        }
    }

    /// <summary>
    /// Picks a straight rush point from the boss toward the target. The first try uses maxDistance
    /// and the fallback uses minDistance, each searched with a 0.5 tolerance. On success it assigns
    /// the attack data and faces the target; on failure it outputs Vector3.zero and false.
    /// </summary>
    bool Charge(float maxDistance, float minDistance, out Vector3 dest)
    {
        if(brain.Target != null && brain.ChargeActionData != null)
        {
            Vector3 posOn = Vector3.zero;
            var dir = brain.Target.position.x < brain.transform.position.x ? -Vector3.right : Vector3.right;
            if(chargeDiagonally)
            {
                dir = (brain.Target.position - brain.transform.position);
                dir.y = 0;
                // The diagonal's depth is capped at half its X offset. An offset of (4, 0, 6)
                // becomes (4, 0, 2) before normalizing.
                if(Mathf.Abs(dir.z) > Mathf.Abs(dir.x) * 0.5f)
                {
                    dir.z = Mathf.Sign(dir.z) * Mathf.Abs(dir.x) * 0.5f;
                }
                dir.Normalize();
                var success = NavUtils.FindStraightPathPosition(brain.transform.position, brain.transform.position + dir * maxDistance, int.MaxValue, 0.25f, out posOn);
                // When the diagonal path fails or reaches no farther than maxAttackDistanceX, the
                // charge falls back to a purely horizontal one.
                if(!success || Vector3.Distance(brain.transform.position, posOn) <= brain.ChargeActionData.maxAttackDistanceX)
                {
                    Debug.LogWarning("Diagonal charge destination not far enough; going straight!");
                    dir = brain.Target.position.x < brain.transform.position.x ? -Vector3.right : Vector3.right;
                }
            }
            var newPos = brain.transform.position + dir * maxDistance;

            var result = NavUtils.FindStraightPathPosition(brain.transform.position, newPos, int.MaxValue, 0.5f, out posOn);
            if(!result)
            {
                newPos = brain.transform.position + dir * minDistance;
                result = NavUtils.FindStraightPathPosition(brain.transform.position, newPos, int.MaxValue, 0.5f, out posOn);
            }

            if(result)
            {
                Debug.Log("Charging for " + Vector3.Distance(brain.transform.position, posOn));
                dest = posOn;
                brain.CurrentAttackData = brain.ChargeActionData;
                brain.FaceTarget();
                return true;
            }
        }

        dest = Vector3.zero;
        return false;
    }
}
