/*
 * Base for actions an enemy brain queues. Each action carries a QueuedActionType category and
 * default hooks that refuse interruption, allow targeting and ignore ticks, damage, successes and
 * animation events. RandomAttackChainAction builds on AttackAction to run a shuffled sequence of
 * named attacks. StartAttack picks the next name, plays its animation and counts it. Tick ends the
 * chain once comboCount attacks have started, or once more than two have started since the last
 * success.
 */
using UnityEngine;

public enum QueuedActionType
{
    None = 0,
    Combat = 1,
    AntiCombat = 2,
    BossFlavor = 3, 
    Movement = 4,
    GenericFlavor = 5,
    IdleFlavor = 6,
    FrozenDebuffFlavor = 7,
    Precombat = 8,
}

public abstract class QueuedAction
{
    protected QueuedActionType actionType;

    public QueuedActionType GetActionType()
    {
        return actionType;
    }

    public abstract string GetName ();
    public abstract bool IsComplete ();

    public virtual bool OverrideChargingObject()
    {
        return false;
    }

    /// <summary>
    /// By default nothing may interrupt an action; overrides decide from the incoming type and
    /// name.
    /// </summary>
    public virtual bool CanInterrupt(QueuedActionType actionType, string actionName)
    {
        return false;
    }

    public virtual bool CanTarget()
    {
        return true;
    }

    public virtual void Interrupt()
    {
    }

    public virtual void Tick(float deltaTime)
    {
    }

    public virtual void OnDamaged(GameObject source, float baseDamage, Vector3 force)
    {
    }

    public virtual void OnAttackSuccess(GameObject target)
    {
    }

    public virtual void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
    }
}

public class RandomAttackChainAction : AttackAction
{
    public const string Name = "RandomAttackChain";

    /// <summary>
    /// A private copy of the attacks argument, shuffled in place so the caller's array is left
    /// untouched.
    /// </summary>
    private string[] attackNames;
    private int startingDirection;
    private int numAttacks;
    /// <summary>
    /// Index of the next attack to start; it wraps to 0 with a reshuffle.
    /// </summary>
    private int attackIndex;
    private int totalAttacks;
    /// <summary>
    /// The value of numAttacks at the most recent successful hit, used to end the chain after a run
    /// of misses.
    /// </summary>
    private int lastAttackSuccess;
    
    public RandomAttackChainAction(EnemyBrain parent, string[] attacks, int comboCount, bool followPlayer = true, bool facePlayer = true)
        : base(parent, followPlayer, facePlayer)
    {
        actionType = QueuedActionType.Combat;
        attackDistanceFudgeFactor = 0;
        lastAttackSuccess = 0;
        totalAttacks = comboCount;
        attackNames = new string[attacks.Length];
        System.Array.Copy(attacks, attackNames, attacks.Length);
        ShuffleAttacks();
    }

    public override string GetName()
    {
        return Name;
    }

    public override void Tick(float deltaTime)
    {
        attackNumber = 0;
        // Completion is checked only after an attack has begun and its animation has stopped. With
        // comboCount 5, the chain ends once numAttacks reaches 5. If the last success came at
        // numAttacks 1, it ends at 4, because 4-1 > 2.
        if (started && attackNames.Length > 0 && numAttacks > 0 && !brain.enemyAnimation.IsPlaying(animName))
        {
            if (numAttacks >= totalAttacks || numAttacks - lastAttackSuccess > 2)
            {
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                if (attackData != null && attackData.attackZone != null)
                {
                    attackData.attackZone.gameObject.SetActive(false);
                }
                complete = true;
                return;
            }
        }
        base.Tick(deltaTime);
    }

    public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
    {
    }

    /// <summary>
    /// Recording the count here resets the miss run that Tick measures.
    /// </summary>
    public override void OnAttackSuccess(GameObject target)
    {
        lastAttackSuccess = numAttacks;
    }

    /// <summary>
    /// A Fisher-Yates shuffle: each pass swaps a random element from the first iter slots into slot
    /// iter-1, fixing the array's tail. Integer Random.Range excludes its upper bound, so an
    /// element may stay in place.
    /// </summary>
    void ShuffleAttacks()
    {
        for (int iter = attackNames.Length; iter > 1; iter--)
        {
            int nextAttack = UnityEngine.Random.Range(0, iter);
            string tmp = attackNames[nextAttack];
            attackNames[nextAttack] = attackNames[iter - 1];
            attackNames[iter - 1] = tmp;
        }
    }

    protected override void StartAttack()
    {
        attackData = brain.FindAttackActionData(attackNames[attackIndex]);
        // An unknown attack name, or a pounce the brain cannot make, ends the whole chain at once
        // instead of trying the next name.
        if (attackData == null || (attackData.checkCanPounce && !brain.CanPounce()))
        {
            brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
            complete = true;
            return;
        }
        // When the list is used up it is reshuffled, so the same name can occur twice in a row
        // across the wrap.
        attackIndex++;
        if(attackIndex >= attackNames.Length)
        {
            attackIndex = 0;
            ShuffleAttacks();
        }
        attackData.charged = false;
        animName = attackData.animName;
        brain.CurrentAttackData = attackData;
        brain.StopMoving(MaxReactionTime);
        if (facePlayer)
        {
            // The first attack always faces the target when facePlayer is set; later ones do so
            // only when TurnReactionTime is 0 or less.
            if (numAttacks == 0 || brain.TurnReactionTime <= 0)
            {
                brain.FaceTarget();
            }
        }
        // Playback speed is attackSpeed (1 when not positive) times AttackSpeedBonus, so 1.5 with
        // a bonus of 1.2 plays at 1.8.
        brain.enemyAnimation.PlayOnce(animName, 0f, (attackData.attackSpeed > 0 ? attackData.attackSpeed : 1) * brain.AttackSpeedBonus, 0, attackData.animStartTime);
        brain.PlaySwipe(attackData);
        started = true;
        hasHit = true;
        reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
        attackTrack = null;
        // For lunging attacks, Spine tracks are scanned from 0 upward until one is playing this
        // attack's animation name, and that track is kept in attackTrack.
        if (attackData != null && attackData.maxLungeDistance > 0)
        {
            lunge = true;
            int idx = 0;
            while (attackTrack == null)
            {
                Spine.TrackEntry track = brain.enemyAnimation.spineAnimation.state.GetCurrent(idx);
                if (track.Animation.Name == attackData.animName)
                {
                    attackTrack = track;
                }
                ++idx;
            }
        }
        // Counted after the attack starts, so Tick's limits compare against attacks actually
        // begun.
        ++numAttacks;
    }
}
