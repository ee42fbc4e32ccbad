/*
 * On an unblocked hit, applies fire damage over time to a living target and attaches a timed flame
 * effect that follows it. It also tosses fireballs from the target in the attacker's facing
 * direction. The flame's lifetime and the burn duration both come from tickTime times damageTicks,
 * so they end together. Damage and fireballs skip dead targets, while the burning sound and the
 * flame are spawned either way. OnProc returns true in every case.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;

public class BurningWeaponProc : WeaponProc {

    public int damageTicks = 3;
    public float damagePerTick = 5f;
    public float tickTime = 0.5f;
    public int spawnFireBallCount = 1;
    public float fireBallSpeed = 15f;
    public GameObject fireBallPrefab = null;
    public GameObject flameEffectPrefab = null;

    public string burningEffectSoundName = string.Empty;
    public string burningTickEffectSoundName = string.Empty;

    public override bool OnProc (Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
        if (!blocked)
        {
            var vitals = target.GetComponent<Vitals>();

            if (!string.IsNullOrEmpty(burningEffectSoundName))
            {
                MasterAudio.PlaySound3DAndForget(burningEffectSoundName, source.transform);
            }

            float duration = tickTime * damageTicks;
            if (!vitals.IsDead)
            {
                var dot = DamageOverTime.AddDamageOverTime(target, source, DamageOverTime.DamageType.Fire, tickTime, duration, damagePerTick);
                dot.soundEffectName = burningTickEffectSoundName;
            }

            // spawn a flame effect following the target for the duration of the burning
            // calculate the local offset for the effect
            Vector3 localOffset = Vector3.zero;
            // The flame and the fireballs anchor to the target's CenterOfMass child when there is
            // one; otherwise they anchor to the root, raised one unit.
            CenterOfMass com = target.GetComponentInChildren<CenterOfMass>();
            Transform animTransform = (com == null ? target.transform : com.transform);
            if (com == null)
            {
                localOffset += Vector3.up;
            }

            if (flameEffectPrefab != null)
            {
                GameObject fireEffect = (GameObject)GameObject.Instantiate(flameEffectPrefab);
                FollowWithOffset following = fireEffect.AddComponent<FollowWithOffset>();
                following.target = animTransform;
                following.localOffset = localOffset;
                following.globalOffset = -Vector3.forward * 0.1f;

                ParticleUtils.SetParticlesActive(fireEffect, true);

                var disableAndDestroy = fireEffect.GetComponent<TimedParticleDisableAndDestroy>();
                // Lifetime goes to whichever timer the prefab carries:
                // TimedParticleDisableAndDestroy if present, else an existing or newly added
                // TimedDestroy; with 3 ticks of 0.5 s either ends after 1.5 s.
                if (disableAndDestroy == null)
                {
                    var timedDestroy = fireEffect.GetComponent<TimedDestroy>();
                    if (timedDestroy == null)
                    {
                        timedDestroy = fireEffect.AddComponent<TimedDestroy>();
                    }
                    timedDestroy.delay = duration;
                }
                else
                {
                    disableAndDestroy.particleDisableDelay = duration;
                    disableAndDestroy.delay = duration + 1f; // we want this to destroy last as it also disabls the particles
                }
            }

            // start flying
            if (!vitals.IsDead && spawnFireBallCount > 0)
            {
                // Direction comes from a HeroBrain's controller or an EnemyBrain; any other source
                // leaves it 0, which tosses the fireballs straight up.
                int direction = 0;
                var hero = (source.GetComponent<HeroBrain>());
                if (hero != null)
                {
                    direction = hero.characterController.CurrentDirection;
                }
                else
                {
                    var enemy = source.GetComponent<EnemyBrain>();
                    if (enemy != null)
                    {
                        direction = enemy.Direction;
                    }
                }

                Vector3 flyDir = Vector3.up;
                if (direction > 0)
                    flyDir = Vector3.right;
                else if (direction < 0)
                    flyDir = -Vector3.right;
                // With speed 15 and direction > 0, flyDir is (15,0,0), and each fireball then gets
                // y in 7.5..15 and x in 11.25..18.75; with direction 0, flyDir is (0,15,0), so y
                // lands in 22.5..30 and x stays 0.
                flyDir *= fireBallSpeed;

                for (int i = 0; i < spawnFireBallCount; ++i)
                {
                    GameObject shruiken = (GameObject) GameObject.Instantiate(fireBallPrefab);
                    // Fireballs spawn at the same anchor point as the flame effect.
                    shruiken.transform.position = animTransform.position + localOffset;
                    var toss = flyDir;
                    toss.y += fireBallSpeed * UnityEngine.Random.Range(0.5f, 1f);
                    toss.x *= UnityEngine.Random.Range(0.75f, 1.25f);
                    Projectile projectile = shruiken.GetComponent<Projectile>();
                    projectile.Toss(toss);
                }
            }
        }

        return true;
    }
}
