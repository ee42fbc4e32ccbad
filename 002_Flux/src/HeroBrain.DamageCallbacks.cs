/*
 * Fills in a DamageData for a hit landed by the hero's current action. When a strong weapon is
 * held and the action is one of its attacks, OnAttackDamageCallback hands the hit to the weapon's
 * own callback. Otherwise it copies the action's damage, stun, shake and hit-stop settings.
 * OnStrongAttackDamageCallback merges action and held-weapon values by taking the larger of each.
 * Both methods leave damageData untouched when no action is running, and both can mark a target
 * that has been on the floor briefly as hit while floored.
 */
using System;
using UnityEngine;

public partial class HeroBrain : MonoBehaviour
{
  public void OnAttackDamageCallback(
    AttackZone attackZone,
    GameObject target,
    DamageData damageData)
  {
    // With no action in progress, damageData keeps whatever the caller put in it.
    if (this.currentAction == null)
      return;
    bool isStrongAttack = false;
    // A hit counts as strong only when a weapon is held and the action is in strongAttackActions
    // or is the strong jump attack; matching actions without a held weapon take the ordinary path.
    if ((UnityEngine.Object) this.heldStrongWeapon != (UnityEngine.Object) null)
    {
      for (int index = 0; index < this.strongAttackActions.Length; ++index)
      {
        if (this.currentAction == this.strongAttackActions[index])
        {
          isStrongAttack = true;
          break;
        }
      }
      if (!isStrongAttack && this.currentAction == this.strongJumpAttackAction)
        isStrongAttack = true;
    }
    if (isStrongAttack)
    {
      this.heldStrongWeapon.OnAttackDamageCallback(attackZone, target, damageData);
    }
    else
    {
      damageData.baseDamage = this.currentAction.damage;
      // Force is scaled rather than replaced, so the caller's direction survives; e.g. force
      // (1,0,0) with knockback 3 becomes (3,0,0).
      damageData.force *= this.currentAction.knockback;
      damageData.stunTime = this.currentAction.stun;
      damageData.knockup = this.currentAction.knockup;
      damageData.canParryProjectiles = this.currentAction.canParryProjectiles;
      damageData.shake = this.currentAction.shake;
      damageData.shakeDelay = this.currentAction.shakeDelay;
      damageData.shakeDuration = this.currentAction.shakeDuration;
      damageData.shakeStrength = this.currentAction.shakeStrength;
      damageData.goreSlotMask = this.GetGoreSlotMask(this.currentAction);
      damageData.useKnockupDelay = this.currentAction != this.dashAction && this.currentAction != this.blockBashAction;
      // Hit-stop needs the flag for the phase currently active; phase Attack with
      // useHitStopForZone1 false gives 0 even if zone 2 enables it.
      if (this.currentAction.currentPhase == HeroBrain.AttackPhase.Attack && this.currentAction.useHitStopForZone1 || this.currentAction.currentPhase == HeroBrain.AttackPhase.Attack2 && this.currentAction.useHitStopForZone2)
        damageData.hitStopDuration = this.currentAction.hitStopDuration;
      else
        damageData.hitStopDuration = 0.0f;
      damageData.knockdownSpeed = this.currentAction.knockdownSpeed;
      damageData.forceGore = this.currentAction.forceGore;
      // A null attack zone is treated as a single-frame hit.
      damageData.singleFrameAttack = attackZone == (UnityEngine.Object) null || !attackZone.processEveryFrame;
      damageData.SetDamageEffectFlags(this.currentAction.damageEffectFlags);
      damageData.enemyType = EnemyType.LastEnemyType;
      damageData.weapon = this.GetWeaponType();
      // Only a knockdown uppercut continues to the floored check.
      if (this.currentAction != this.uppercutAction || !this.currentAction.Knockdown)
        return;
      EnemyBrain targetBrain = target.GetComponent<EnemyBrain>();
      // For Alex or Guinevere, FloorTime from 0 up to about 0.45 inclusive qualifies; e.g. 0.3
      // sets both flags, 0.5 sets none.
      if ((this.playerCharacterType == PlayerCharacter.Alex || this.playerCharacterType == PlayerCharacter.Guinevere) && targetBrain != null && targetBrain.FloorTime >= 0.0 && targetBrain.FloorTime <= 0.449999988079071)
      {
        damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.KnockdownFloored, true);
      }
    }
  }

  public void OnStrongAttackDamageCallback(
    AttackZone attackZone,
    GameObject target,
    DamageData damageData)
  {
    if (this.currentAction == null)
      return;
    // Taking the maximum means a weak action cannot lower the weapon's hit; e.g. action damage 5
    // against incoming 8 keeps 8.
    damageData.baseDamage = Mathf.Max(this.currentAction.damage, damageData.baseDamage);
    // Force becomes a unit vector facing the character times the larger knockback; a direction of
    // exactly 0 counts as right.
    damageData.force = ((float) this.characterController.CurrentDirection >= 0.0 ? Vector3.right : -Vector3.right) * Mathf.Max(this.heldStrongWeapon.knockback, this.currentAction.knockback);
    damageData.stunTime = this.currentAction.stun;
    damageData.knockup = Mathf.Max(this.currentAction.knockup, this.heldStrongWeapon.knockup);
    damageData.shake = this.currentAction.shake;
    damageData.shakeDelay = this.currentAction.shakeDelay;
    damageData.shakeDuration = this.currentAction.shakeDuration;
    damageData.shakeStrength = this.currentAction.shakeStrength;
    damageData.useKnockupDelay = false;
    damageData.singleFrameAttack = attackZone == (UnityEngine.Object) null || !attackZone.processEveryFrame;
    damageData.hitStopDuration = Mathf.Max(this.heldStrongWeapon.enemyHitStop, this.currentAction.hitStopDuration);
    damageData.SetDamageEffectFlags(this.currentAction.damageEffectFlags);
    EnemyBrain targetBrain = target.GetComponent<EnemyBrain>();
    // Here FloorTime must be at least 0 and below about 0.45, and a qualifying target also gets
    // Knockdown.
    if (targetBrain == null || targetBrain.FloorTime < 0.0 || targetBrain.FloorTime >= 0.449999988079071)
      return;
    Debug.Log("Enemy on the floor for " + targetBrain.FloorTime + " seconds");
    damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
    damageData.SetDamageEffectFlag(DamageEffectFlags.KnockdownFloored, true);
    damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
  }
}
