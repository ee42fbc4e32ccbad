/*
 * Holds the serializable tuning types for this hero (weapon placement, knockdown timing, attacks,
 * finishers, bone slots, interaction animations), a few private caches, and coroutines that finish
 * a hero action one frame later, after a delay, after a pause or when an animation ends. The
 * coroutines share the hero's state: pauseTime, controlState, currentAction, lungeVelocity and
 * lungeTime, and whether characterInput and characterController are enabled. Most of them wait
 * first, then re-check that state before acting, because other code may have changed it during the
 * wait. Voice lines run in order: WaitTriggerUtterance, then DelayedTriggerUtterance, then the
 * OnUtterancePlayed callback, then ShowUtteranceDialog, which makes the caption and plays the
 * voice. Wolf summoning, extra lives and editor gizmos for the slam and ray distances are here
 * too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using Time = UnityEngine.Time;

public partial class HeroBrain : MonoBehaviour
{
    /// <summary>
    /// Held and holstered placement for a weapon. Offsets and rotations default to zero and both
    /// scales default to one, so an unfilled entry leaves the weapon untransformed.
    /// </summary>
    [Serializable]
    public class WeaponOffset
    {
        public Vector3 heldOffset = Vector3.zero;

        public Vector3 heldRotation = Vector3.zero;

        public Vector3 holsterOffset = Vector3.zero;

        public Vector3 holsterRotation = Vector3.zero;

        public Vector3 holsterScale = Vector3.one;

        public Vector3 heldScale = Vector3.one;
    }

    [Serializable]
    public class KnockdownData
    {
        public float animMaxHeightTime;
        public float animLandTime;
        /// <summary>
        /// Defaults to 1, so the landing animation plays at normal speed unless tuned.
        /// </summary>
        public float animLandSpeed = 1f;
    }

    /// <summary>
    /// One attack's full tuning. currentPhase is runtime state kept on the same object, so
    /// DelayedBlockBash writes Warmup straight into the shared blockBashAction instance.
    /// </summary>
    [Serializable]
    public class AttackAction
    {
        public HeroBrain.AttackPhase currentPhase;
        public string animationName = string.Empty;
        public string altAnimationName = string.Empty;
        public float delay;
        public float showDelay;
        public float damage;
        public float knockback;
        public float knockup;
        public float stun;
        public float hitStopDuration;
        public float cameraShakePower;
        public float cameraBouncePower;
        public float cameraBounceDuration;
        public float lungeVelocity;
        public float lungeDuration;
        public float strongAttackExtraRange;
        public string tag = string.Empty;
        public AttackZone attackZone;
        public AttackZone attackZone2;
        public DamageEffectFlags[] damageEffectFlags;
        public string soundEffectGroupName = string.Empty;
        [HideInInspector]
        public string secondaryAnimationName = string.Empty;
        public AudioEffect.AudioEffectType hitEffectAudioType;
        public string[] extraHitSoundNames;
        public float knockdownSpeed = 1f;
        public float cameraShakeDuration = 0.1f;
        public float cameraShakeSpeed = 10f;
        public bool shake;
        public float shakeDelay;
        public int scorePerHit = 10;
        public bool useHitStopForZone1 = true;
        public bool useHitStopForZone2 = true;
        public bool canParryProjectiles = true;
        public float minSwipeRandomRotation;
        public float maxSwipeRandomRotation;
        public float shakeDuration = 0.1f;
        public float shakeStrength = 0.2f;
        public float attackSpeed = 1f;
        public Vector3 offset = Vector3.zero;
        public SpriteEffectAnimation[] swipeAnims;
        public SpriteEffectAnimation[] bloodAnims;
        public string[] effectNames;
        public string[] bloodEffectNames;
        public Transform effectTarget;
        public GameObject target;
        public GoreSlotType[] goreSlotTypes;
        [HideInInspector]
        public int goreSlotMask = -1;
        public bool forceGore;
        public bool forceOffset;
        public string hitEffectGroupName = string.Empty;
        public string voiceEffectGroupName = string.Empty;
        public float voiceEffectPlayChance = 1f;

        /// <summary>
        /// Scans damageEffectFlags and returns false as soon as an IgnoreBlock entry is found. An
        /// empty array gives true. The array must not be null here, and the same holds for the four
        /// properties below.
        /// </summary>
        public bool CanBlock
        {
            get
            {
                for (int i = 0; i < damageEffectFlags.Length; i++)
                {
                    if (damageEffectFlags[i] == DamageEffectFlags.IgnoreBlock) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True only when some entry is HitFloored. An empty array gives false.
        /// </summary>
        public bool CanHitFloored
        {
            get
            {
                for (int i = 0; i < damageEffectFlags.Length; i++)
                {
                    if (damageEffectFlags[i] == DamageEffectFlags.HitFloored) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when some entry is HitDestructible. Duplicates do not matter, because the
        /// first match returns.
        /// </summary>
        public bool CanHitDestructible
        {
            get
            {
                for (int i = 0; i < damageEffectFlags.Length; i++)
                {
                    if (damageEffectFlags[i] == DamageEffectFlags.HitDestructible) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when some entry is BreakBlock.
        /// </summary>
        public bool BreakBlock
        {
            get
            {
                for (int i = 0; i < damageEffectFlags.Length; i++)
                {
                    if (damageEffectFlags[i] == DamageEffectFlags.BreakBlock) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when some entry is Knockdown.
        /// </summary>
        public bool Knockdown
        {
            get
            {
                for (int i = 0; i < damageEffectFlags.Length; i++)
                {
                    if (damageEffectFlags[i] == DamageEffectFlags.Knockdown) return true;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Tuning for a finisher move. The enabled flag defaults to true, and currentTarget is a hidden
    /// runtime slot for the enemy being finished.
    /// </summary>
    [Serializable]
    public class FinisherAction
    {
        public bool enabled = true;
        public string animationName = string.Empty;
        [HideInInspector]
        public string secondaryAnimationName = string.Empty;
        public AudioEffect.AudioEffectType hitEffectAudioType;
        public string soundEffectGroupName = string.Empty;
        public float cameraShakeDuration = 0.1f;
        public float cameraShakeSpeed = 10f;
        public float attackSpeed = 1f;
        public float hitStopDuration;
        public Vector3 shakePower = Vector3.zero;
        public float cameraShakePower;
        public float shakeSpeed = 12f;
        public Vector3 bouncePower = Vector3.zero;
        public float cameraBouncePower;
        public float cameraBounceDuration;
        public float lungeVelocity;
        public float lungeDuration;
        public float shakeDuration;
        public float bounceDuration;
        public SpriteEffectAnimation[] swipeAnims;
        public SpriteEffectAnimation[] bloodAnims;
        public string[] hitEffectNames;
        public Transform hitEffectTarget;
        public string[] bloodEffectNames;
        public Transform bloodEffectTarget;
        public bool useOverSkeleton = true;
        public GameObject target;
        public string[] tags;
        public GoreSlotType[] goreSlotTypes;
        [HideInInspector]
        public int goreSlotMask = -1;
        public bool forceGore;
        public bool blockGoreSpawning;
        public string goreTag = string.Empty;
        public float goreForceMultiplier = 1f;
        public bool forceOffset;
        public Vector3 localOffset = Vector3.zero;
        public Vector3 worldOffset = Vector3.zero;
        public bool forceDirection;
        public bool faceTarget;
        public string hitEffectGroupName = string.Empty;
        public string voiceEffectGroupName = string.Empty;
        [HideInInspector]
        public EnemyBrain currentTarget;
    }

    [Serializable]
    public class BoneSlot
    {
        public string boneName = string.Empty;
        public bool allSlots;
        public string[] slotNames;
    }

    [Serializable]
    public class InteractionAnimation
    {
        public float startTime;
        public string animName = string.Empty;
        public bool chargeUp;
        public InteractionAnimationType animationType = InteractionAnimationType.PickUp;
        public float triggerTime = -1f;
    }

    /// <summary>
    /// Snapshot of a position and two rotation values.
    /// </summary>
    private class TransformState
    {
        public Vector3 position;
        public float mainRotation;
        public float animatedRotation;
    }

    /// <summary>
    /// Groups the components found on one hit source object, with a lastTime stamp.
    /// </summary>
    private class AttackSuccessCache
    {
        public GameObject source;
        public EnemyBrain enemyBrain;
        public Destructible destructible;
        public Indestructible indestructible;
        public Vitals vitals;
        public HeroBrain heroBrain;
        public Dummy dummy;
        public ShieldBlock shieldBlock;
        public HitEffectOverride hitEffectOverride;
        public float lastTime;
    }

    /// <summary>
    /// Pairs a collider with its DamageZone and a lastTime stamp.
    /// </summary>
    private class GroundGrappleCache
    {
        public Collider source;
        public DamageZone damageZone;
        public float lastTime;
    }

    public event Action OnKillComboReset;

    /// <summary>
    /// Ends an attack that hit a block. It restores normal control, recenters animatedObject and
    /// clears both the hero's and the ShieldBlock's blocking state. It then plays a recoil with a
    /// short lunge, using the blocked animation when one is named and the damaged-front animation
    /// otherwise.
    /// </summary>
    private IEnumerator DelayedBreakBlock(float lungeSpeed)
    {
        // Skips one frame so the code that started this coroutine finishes its frame before
        // control state is reset.
        yield return null;
        // Waits out any hit stop. Nothing below runs until pauseTime reaches zero or less.
        while (this.pauseTime > 0f)
        {
            yield return null;
        }

        this.controlState = HeroBrain.ControlState.Normal;
        this.standUpGrappleDelayTime = 0.25f;
        this.animatedObject.localPosition = Vector3.zero;
        this.characterInput.enabled = true;
        this.characterController.controllerActive = true;
        this.heroAnimation.TimeScale = 1f;
        // Assumes a ShieldBlock component sits on this object. A null result would throw on the
        // next line.
        ShieldBlock shieldBlock = base.GetComponent<ShieldBlock>();
        shieldBlock.blockTime = -1f;
        shieldBlock.isBlocking = false;
        this.blockTime = -1f;
        this.lastBlockPressTime = 0f;
        // With no blocked animation configured, the damaged-front animation stands in as the
        // recoil.
        if (string.IsNullOrEmpty(this.attackBlockedAnimName))
        {
            Spine.Animation damagedFrontAnim = this.heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(this.damagedFrontAnimName);

            // Spine's FindAnimation returns null for an unknown name. In that case the input stun
            // is skipped, but the animation is still requested.
            if(damagedFrontAnim != null)
            {
                // The stun lasts as long as the animation at its current speed. For example, a 0.6
                // s clip with AnimSpeedFactor 1.5 gives a 0.4 s stun.
                this.characterInput.Stun(damagedFrontAnim.Duration / this.heroAnimation.AnimSpeedFactor);
            }

            this.heroAnimation.PlayOnce(this.damagedFrontAnimName, 0f, 1f, 0f);
            ShakeEffect.Shake(this.animatedObject.gameObject, Vector3.up * 0.5f, 12f, 0.2f, 0f,
                ShakeEffect.ShakeTarget.Position);
            // The velocity is divided by the lunge time, so the distance covered always equals
            // lungeSpeed. For example, lungeSpeed 2 gives 20 units per second for 0.1 s, which is
            // 2 units.
            float blockBreakerLungeTime = 0.1f;
            this.lungeVelocity = lungeSpeed / blockBreakerLungeTime;
            this.lungeTime = blockBreakerLungeTime;
        }
        else
        {
            // This branch does no null check, so attackBlockedAnimName must name an animation that
            // exists in the skeleton.
            Spine.Animation attackBlockedAnim = this.heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(this.attackBlockedAnimName);

            // The controller and the input are stunned for the same scaled clip length, so
            // movement and commands unlock together.
            this.characterController.Stun(attackBlockedAnim.Duration / this.heroAnimation.AnimSpeedFactor);
            this.characterInput.Stun(attackBlockedAnim.Duration / this.heroAnimation.AnimSpeedFactor);
            this.heroAnimation.PlayOnce(this.attackBlockedAnimName, 0f, 1f, 0f);
            ShakeEffect.Shake(this.animatedObject.gameObject, Vector3.up * 0.5f, 12f, 0.25f, 0f,
                ShakeEffect.ShakeTarget.Position);
            // Same distance rule as the fallback branch, but over attackBlockedLungeTime.
            this.lungeVelocity = lungeSpeed / this.attackBlockedLungeTime;
            this.lungeTime = this.attackBlockedLungeTime;
            // Stops waiting early if something else, such as taking a hit, moves controlState away
            // from Normal.
            while (this.controlState == HeroBrain.ControlState.Normal &&
                   this.heroAnimation.IsPlaying(this.attackBlockedAnimName))
            {
                yield return null;
            }

            print(this.controlState + " - " + this.characterController.State);
            // The follow-up runs only if the hero is still in normal control and the controller
            // state is NORMAL after the recoil.
            if (this.controlState == HeroBrain.ControlState.Normal &&
                this.characterController.State == CharacterState.NORMAL)
            {
                // Adds a 0.1 s lock, then clears currentAction so a new attack can start.
                this.characterController.Stun(0.1f);
                this.characterInput.Stun(0.1f);
                yield return new WaitForSeconds(0.1f);
                this.currentAction = null;
                print(this.controlState + " - " + this.characterController.State);
                if (this.controlState == HeroBrain.ControlState.Normal &&
                    (this.characterController.State == CharacterState.NORMAL ||
                     this.characterController.State == CharacterState.STUNNED))
                {
                    // If Block is still held after the recoil, the hero goes straight back into
                    // blocking. It blocks in the direction it currently faces, blockTime is
                    // stamped with now and the animation is stopped.
                    if (characterInput.Sensor.GetActionActive(InputManager.ActionType.Block))
                    {
                        base.StartCoroutine(DelayedSetInputEnabled(false, true));
                        this.idleTime = 0f;
                        this.blockComboCount = 0;
                        shieldBlock.isBlocking = true;
                        shieldBlock.blockTime = Time.time;
                        shieldBlock.blockingDirection = this.characterController.CurrentDirection;
                        this.heroAnimation.Stop();
                        this.controlState = HeroBrain.ControlState.Blocking;
                    }
                }
            }
        }
    }

    /// <summary>
    /// After the delay, starts the block bash only if no other action began meanwhile. It resets
    /// hasHit so this bash can land a new hit, sets the Warmup phase, starts the swipe coroutine,
    /// shakes the sprite and may play a voice line.
    /// </summary>
    private IEnumerator DelayedBlockBash(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (this.currentAction == null)
        {
            this.currentAction = this.blockBashAction;
            this.hasHit = false;
            this.heroAnimation.TimeScale = 1f;
            this.heroAnimation.enabled = true;
            this.heroAnimation.PlayOnce(this.currentAction.animationName, 0f, 1f, 0f);
            this.currentAction.currentPhase = HeroBrain.AttackPhase.Warmup;
            base.StartCoroutine(this.PlaySwipe(this.currentAction));
            ShakeEffect.Shake(this.animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.3f, 0f,
                ShakeEffect.ShakeTarget.Position);
            if (!string.IsNullOrEmpty(this.currentAction.voiceEffectGroupName) &&
                UnityEngine.Random.value <= this.currentAction.voiceEffectPlayChance)
            {
                MasterAudio.PlaySound3DAtTransformAndForget(this.currentAction.voiceEffectGroupName, base.transform);
            }

            base.StartCoroutine(DelayedSetInputEnabled(false, true));
            this.idleTime = 0f;
            // Zeroing lungeTime cancels any lunge left from the previous move.
            this.lungeTime = 0f;
        }
    }

    /// <summary>
    /// Waits numFrames frames, then forces the looped animation. A value of 0 or less forces it
    /// with no frame skipped.
    /// </summary>
    private IEnumerator DelayedForceIdle(int numFrames = 1)
    {
        int i = 0;
        while (i < numFrames)
        {
            yield return null;
            i++;
        }

        this.heroAnimation.ForceLooped();
    }

    /// <summary>
    /// Waits for hit stop to end, then waits delayTime seconds of scaled time. The looped animation
    /// is forced only if something is still playing.
    /// </summary>
    private IEnumerator DelayedGuinJumpAttackBlocked(float delayTime)
    {
        while (this.pauseTime > 0f)
        {
            yield return null;
        }

        yield return new WaitForSeconds(delayTime);
        if (this.heroAnimation.IsPlaying())
        {
            this.heroAnimation.ForceLooped();
        }
    }

    private IEnumerator DelayedWeaponSlamEffect(Weapon weapon)
    {
        // Runs after rendering in this frame. The null check also catches a weapon object
        // destroyed during the frame.
        yield return new WaitForEndOfFrame();
        if (weapon != null)
        {
            weapon.OnSlam(this);
        }

        yield break;
    }

    /// <summary>
    /// Waits until this weapon's attack animation stops. The weapon is dropped only if it is still
    /// the held one, so a weapon swapped in meanwhile is kept.
    /// </summary>
    private IEnumerator DelayedDropWeapon(Weapon weapon)
    {
        string animName = this.GetWeaponAttackAnimation(weapon);
        while (this.heroAnimation.IsPlaying(animName))
        {
            yield return null;
        }

        if (this.heldWeapon == weapon)
        {
            this.ForceDropWeapon();
        }
    }

    /// <summary>
    /// Drops the strong weapon once its attack is over. For a strong ground attack, that means when
    /// the attack's animation stops. For the strong jump attack, it means one frame after landing.
    /// With no current action, or any other action, nothing happens.
    /// </summary>
    private IEnumerator DelayedDropStrongWeapon(Weapon weapon)
    {
        if (this.currentAction != null)
        {
            string animName = string.Empty;
            for (int i = 0; i < this.strongAttackActions.Length; i++)
            {
                if (this.currentAction == this.strongAttackActions[i])
                {
                    animName = this.currentAction.animationName;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(animName))
            {
                while (this.heroAnimation.IsPlaying(animName))
                {
                    yield return null;
                }

                if (this.heldStrongWeapon == weapon)
                {
                    this.ForceDropStrongWeapon();
                }
            }
            else if (this.currentAction == this.strongJumpAttackAction)
            {
                while (!this.wasGrounded)
                {
                    yield return null;
                }

                // One extra frame after wasGrounded turns true lets the landing finish before the
                // drop.
                yield return null;
                if (this.heldStrongWeapon == weapon)
                {
                    this.ForceDropStrongWeapon();
                }
            }
        }
    }

    /// <summary>
    /// Clears pauseTime only after everything else in this frame has run, so anything reading it
    /// this frame still sees the pause.
    /// </summary>
    private IEnumerator ResetPauseEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        this.pauseTime = 0f;
    }

    /// <summary>
    /// Holsters one frame later instead of during the current frame.
    /// </summary>
    private IEnumerator DelayedHolsterWeapon()
    {
        yield return null;
        this.HolsterWeapon();
        yield break;
    }

    /// <summary>
    /// After one frame, sets A to 0 on each non-null entry of slotsDisabled and to 1 on each entry
    /// of slotsEnabled. DelayedShowWeaponHeldSlots applies the opposite values.
    /// </summary>
    public IEnumerator DelayedHideWeaponHeldSlots()
    {
        yield return null;
        for (int i = 0; i < this.slotsDisabled.Count; i++)
        {
            if (this.slotsDisabled[i] != null)
            {
                this.slotsDisabled[i].A = 0f;
            }
        }

        for (int j = 0; j < this.slotsEnabled.Count; j++)
        {
            if (this.slotsEnabled[j] != null)
            {
                this.slotsEnabled[j].A = 1f;
            }
        }
    }

    public IEnumerator DelayedShowWeaponHeldSlots()
    {
        yield return null;
        for (int i = 0; i < this.slotsDisabled.Count; i++)
        {
            if (this.slotsDisabled[i] != null)
            {
                this.slotsDisabled[i].A = 1f;
            }
        }

        for (int j = 0; j < this.slotsEnabled.Count; j++)
        {
            if (this.slotsEnabled[j] != null)
            {
                this.slotsEnabled[j].A = 0f;
            }
        }
    }

    /// <summary>
    /// After the delay, locks movement and input for the blocked animation's scaled length, then
    /// plays it. The name must resolve, because there is no null check.
    /// </summary>
    private IEnumerator DelayedPlayAttackBrokenAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);

        Spine.Animation attackBlockedAnim = this.heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(this.attackBlockedAnimName);

        this.characterController.Stun(attackBlockedAnim.Duration / this.heroAnimation.AnimSpeedFactor);
        this.characterInput.Stun(attackBlockedAnim.Duration / this.heroAnimation.AnimSpeedFactor);
        this.heroAnimation.PlayOnce(this.attackBlockedAnimName, 0f, 1f, 0f);
        yield break;
    }

    /// <summary>
    /// Rewinds a charging interaction animation toward its start. It stops when the track reaches
    /// time zero or the player presses a direction or Jump, then returns to the looped animation.
    /// </summary>
    private IEnumerator FadeChargingInteractionAnimation(TrackEntry track)
    {
        while (track.Time > 0f)
        {
            if (this.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Left) ||
                this.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Right) ||
                this.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Up) ||
                this.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Down) ||
                this.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Jump))
            {
                break;
            }

            // Rewinds at 0.75 of player-scaled time. For example, a track at 0.6 s loses 0.0125 s
            // per frame at 60 fps, so it reaches zero after 48 frames, which is 0.8 s.
            track.Time -= TimeUtils.GetDeltaTime(TimeScaleType.Player) * 0.75f;
            yield return null;
        }

        this.heroAnimation.ForceLooped();
    }

    /// <summary>
    /// Waits while the same strong attack keeps playing with the weapon held. Afterwards, if the
    /// strong weapon still follows weaponBone, it gets its held scale back.
    /// </summary>
    private IEnumerator DelayedResetWeaponFlipping(AttackAction strongAttackAction)
    {
        while (this.heldStrongWeapon != null && this.currentAction == strongAttackAction &&
               this.heroAnimation.IsPlaying(strongAttackAction.animationName))
        {
            yield return null;
        }

        if (this.heldStrongWeapon != null && this.heldStrongWeaponBoneFollower != null &&
            this.heldStrongWeaponBoneFollower.bone == this.weaponBone)
        {
            Vector3 heldScale = this.GetHeldScale(this.heldStrongWeapon);
            this.heldStrongWeaponBoneFollower.localScale = heldScale;
        }
    }

    /// <summary>
    /// Queues a voice line behind on-screen messages, running dialog and any utterance coroutine
    /// already going, in that order. It then starts DelayedTriggerUtterance and stores its handle
    /// in utteranceCoroutine.
    /// </summary>
    public IEnumerator WaitTriggerUtterance(UtteranceTrigger trigger, string tag, bool waitForMessages,
        bool waitForDialog)
    {
        if (waitForMessages)
        {
            while (SceneManagerResource<ModelessFadeIn>.Exists && SceneManagerResource<ModelessFadeIn>.Instance.IsShown)
            {
                yield return null;
            }
        }

        if (waitForDialog)
        {
            while (SceneManagerResource<DialogSystem>.Exists && SceneManagerResource<DialogSystem>.Instance.IsPlaying)
            {
                yield return null;
            }
        }

        if (this.utteranceCoroutine != null)
        {
            // Yielding a Coroutine handle suspends this one until that coroutine finishes.
            yield return this.utteranceCoroutine;
        }

        this.utteranceCoroutine = base.StartCoroutine(this.DelayedTriggerUtterance(trigger, tag, 0f));
        yield break;
    }

    /// <summary>
    /// Drops the line while the level is not Ready or rage is active. If LevelController is absent,
    /// only the rage check applies.
    /// </summary>
    public IEnumerator DelayedTriggerUtterance(UtteranceTrigger trigger, string tag, float extraDelay = 0f)
    {
        if ((LevelController.Instance != null && LevelController.Instance.CurrentState != LevelController.State.Ready) ||
            this.rageTime > 0f)
        {
            yield break;
        }

        float totalDelay = extraDelay;
        if (totalDelay > 0f)
        {
            yield return new WaitForSeconds(totalDelay);
        }

        // Waits out a global slowdown before speaking.
        while (SingletonResource<SlowdownManager>.Exists && SingletonResource<SlowdownManager>.Instance.IsSlow(TimeScaleType.Global))
        {
            yield return null;
        }

        // Uses real time, so the 0.5 s cap on waiting for a current utterance holds even when the
        // game is slowed. If that voice is still going after the cap, this line is skipped.
        float startWaitTime = Time.realtimeSinceStartup;
        while (VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Utterance) &&
               Time.realtimeSinceStartup - startWaitTime < 0.5f)
        {
            yield return null;
        }

        if (VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Utterance))
        {
            yield break;
        }

        bool canInterrupt = false;
        // Only a Misc trigger while the hero is dead is forced to play.
        bool forcePlay = (trigger == UtteranceTrigger.Misc && this.vitals.IsDead);
        bool shouldPlay = true;
        // A caption prompt still showing from an earlier line blocks this new line.
        if (!canInterrupt && !string.IsNullOrEmpty(this.utterancePromptId) &&
            SingletonResource<PromptManager>.Instance.HasPrompt(this.utterancePromptId))
        {
            shouldPlay = false;
        }

        if (shouldPlay)
        {
            // UtteranceController chooses and starts the line, then calls OnUtterancePlayed, which
            // shows the caption and starts the voice.
            UtteranceController.Instance.TriggerUtterance(this.playerCharacterType, trigger, tag, forcePlay,
                new Action<UtteranceTriggerData, UtteranceLine>(this.OnUtterancePlayed));
        }

        this.utteranceCoroutine = null;
        yield break;
    }

    public void OnUtterancePlayed(UtteranceTriggerData triggerData, UtteranceLine line)
    {
        // Passes canInterrupt as true, so an existing caption never blocks a line the controller
        // has already chosen.
        this.ShowUtteranceDialog(line, true);
    }

    /// <summary>
    /// Shows one line: stops the previous line's voice if it had one, removes its caption, adds a
    /// caption when captions are enabled and starts the new voice if the line has one.
    /// </summary>
    public void ShowUtteranceDialog(UtteranceLine line, bool canInterrupt)
    {
        if (!string.IsNullOrEmpty(this.utterancePromptId) && !canInterrupt &&
            SingletonResource<PromptManager>.Instance.HasPrompt(this.utterancePromptId))
        {
            return;
        }

        if (this.utteranceLine != null && !string.IsNullOrEmpty(this.utteranceLine.voiceOverName))
        {
            VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Utterance);
        }

        // Removes the old caption before making a new one, so at most one caption follows the hero.
        SingletonResource<PromptManager>.Instance.DestroyPrompt(this.utterancePromptId);
        this.utteranceLine = line;
        if (GlobalVariables.showCaptions)
        {
            // The caption's lifetime comes from GetLineAutoDuration for this line.
            this.utterancePromptId =
                SingletonResource<PromptManager>.Instance.CreateCaptionPrompt(this, line.Text,
                    Vector3.forward * -0.1f, line.GetLineAutoDuration(), line.translationText);
        }

        if (!string.IsNullOrEmpty(line.voiceOverName))
        {
            // The voice coroutine runs on VoiceOverPlayer, so deactivating the hero does not stop
            // it.
            VoiceOverPlayer.Instance.StartCoroutine(
                VoiceOverPlayer.Instance.PlayAsync(line.voiceOverName, VoiceOverChannelType.Utterance,
                    line.voiceOverVolume, false, false, null));
        }
    }

    /// <summary>
    /// Waits until no console popup exists, then asks LevelController for wolves. wolfTargetCount
    /// is the value that call returns.
    /// </summary>
    public IEnumerator DelayedSummonWolves()
    {
        while (SceneManagerResource<ConsolePopup>.Exists)
        {
            yield return null;
        }

        int wolfTargetCount = LevelController.Instance.CallWolves(this, this.summonWolvesDelay);
        // The summon goes ahead only with a wolf pack and a count above zero. A count of zero logs
        // and plays an error sound. A positive count without a pack does nothing.
        if (LevelController.Instance.HasWolfPack && wolfTargetCount > 0)
        {
            // The charge is spent only after a successful summon, and never when unlimitedWolfs is
            // set.
            if (!GlobalVariables.unlimitedWolfs)
            {
                this.wolfCount--;
            }

            // Empties the hands before the summon animation: the projectile and normal weapon are
            // dropped, and a strong weapon on weaponBone is holstered.
            if (this.heldProjectile != null)
            {
                this.ForceDropProjectile();
            }

            if (this.heldWeapon != null)
            {
                this.ForceDropWeapon();
            }

            if (this.heldStrongWeapon != null && this.heldStrongWeaponBoneFollower != null &&
                this.heldStrongWeaponBoneFollower.bone == this.weaponBone)
            {
                this.HolsterWeapon();
            }

            this.characterInput.ResetMovement();
            this.characterInput.enabled = false;
            this.characterController.controllerActive = false;
            this.heroAnimation.PlayOnce(this.summonWolvesAnimName, 0f, 1f, 0f);
            if (!string.IsNullOrEmpty(this.wolfSpawnSoundGroupName))
            {
                MasterAudio.PlaySound3DAndForget(this.wolfSpawnSoundGroupName, base.transform, false);
            }

            if (!string.IsNullOrEmpty(this.rageActivateVoiceName))
            {
                MasterAudio.PlaySound3DAndForget(this.rageActivateVoiceName, base.transform, false, 1f, null, 0.1f);
            }

            // Waits summonWolvesDelay seconds, the same delay passed to CallWolves, before the
            // pack may slow players and play its spawn sounds.
            yield return new WaitForSeconds(this.summonWolvesDelay);
            LevelController.Instance.CurrentWolfPack.canSlowPlayers = true;
            LevelController.Instance.CurrentWolfPack.PlaySpawnSounds();
            if (!string.IsNullOrEmpty(this.summonWolvesSoundGroupName))
            {
                MasterAudio.PlaySound3DAndForget(this.summonWolvesSoundGroupName, base.transform, false);
            }

            while (this.heroAnimation.IsPlaying(this.summonWolvesAnimName))
            {
                // Reapplied every frame, so input and the controller stay locked for the whole
                // summon animation.
                this.characterInput.enabled = false;
                this.characterController.controllerActive = false;
                yield return null;
            }

            this.characterInput.enabled = true;
            this.characterController.controllerActive = true;
            yield return new WaitForSeconds(0.5f);
            // Cancels any pending utterance so the wolves line takes its place 0.5 s after control
            // returns.
            if (this.utteranceCoroutine != null)
            {
                base.StopCoroutine(this.utteranceCoroutine);
            }

            this.utteranceCoroutine = base.StartCoroutine(this.DelayedTriggerUtterance(UtteranceTrigger.Wolves,
                string.Empty));
        }
        else if (wolfTargetCount == 0)
        {
            Debug.Log("No wolves spawned!");
            MasterAudio.PlaySound("Error", 1f, null, 0f, null, false);
        }
    }

    /// <summary>
    /// Waits while the pause menu is up, unless a score screen exists.
    /// </summary>
    private IEnumerator DelayedGiveExtraLife(int newLifeScore)
    {
        while (GlobalVariables.pauseMenuActive && !SceneManagerAssetBundle<ScoreScreenUI>.Exists)
        {
            yield return null;
        }

        // A life is granted only at 1 or 2 lives, so the count never goes past 3 and a hero at 0
        // lives gets none. The score is saved only when a life is granted.
        if (this.vitals.Lives > 0 && this.vitals.Lives < 3)
        {
            this.vitals.Lives++;
            GlobalVariables.gameSession.SetInt(this.lastExtraLifeScoreKey, newLifeScore);
            SceneManagerResource<ModelessPopup>.Instance.QueueMessage(
                LanguageUtils.GetTranslation("COMMON_EXTRA_LIFE", "Extra life unlocked!"), string.Empty);
        }

        // Notifies the game session that a life was gained, whether or not the count changed.
        if (GlobalVariables.gameSession != null)
        {
            GlobalVariables.gameSession.OnPlayerLifeGained(this.characterInput.playerNum);
        }
    }

    /// <summary>
    /// Editor gizmos. Red marks the slam range along ±X and ±Z, with small cubes at the ends. Blue
    /// draws two Z rays 0.25 apart at rayZHeightOffset. White marks the lunge check point in the
    /// facing direction.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(base.transform.position, base.transform.position + Vector3.right * this.slamDamageDistanceX);
        Gizmos.DrawCube(base.transform.position + Vector3.right * this.slamDamageDistanceX, Vector3.one * 0.25f);
        Gizmos.DrawLine(base.transform.position, base.transform.position - Vector3.right * this.slamDamageDistanceX);
        Gizmos.DrawCube(base.transform.position - Vector3.right * this.slamDamageDistanceX, Vector3.one * 0.25f);
        Gizmos.DrawLine(base.transform.position, base.transform.position + Vector3.forward * this.slamDamageDistanceZ);
        Gizmos.DrawCube(base.transform.position + Vector3.forward * this.slamDamageDistanceZ, Vector3.one * 0.25f);
        Gizmos.DrawLine(base.transform.position, base.transform.position - Vector3.forward * this.slamDamageDistanceZ);
        Gizmos.DrawCube(base.transform.position - Vector3.forward * this.slamDamageDistanceZ, Vector3.one * 0.25f);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(
            base.transform.position + Vector3.up * this.rayZHeightOffset + Vector3.right * 0.25f +
            Vector3.forward * this.rayZDistance,
            base.transform.position + Vector3.up * this.rayZHeightOffset + Vector3.right * 0.25f -
            Vector3.forward * this.rayZDistance);
        Gizmos.DrawLine(
            base.transform.position + Vector3.up * this.rayZHeightOffset - Vector3.right * 0.25f +
            Vector3.forward * this.rayZDistance,
            base.transform.position + Vector3.up * this.rayZHeightOffset - Vector3.right * 0.25f -
            Vector3.forward * this.rayZDistance);
        Gizmos.color = Color.white;
        Vector3 xLungeDirection = Vector3.right * this.xLungeCheckDistance;
        // Flips the lunge check point to the left when CurrentDirection is negative.
        // characterController must be assigned for this to run in the editor.
        if (this.characterController.CurrentDirection < 0)
        {
            xLungeDirection = -xLungeDirection;
        }

        // Raised one unit above the hero, at xLungeCheckDistance in the facing direction.
        Gizmos.DrawWireSphere(base.transform.position + xLungeDirection + Vector3.up, 0.25f);
    }
}
