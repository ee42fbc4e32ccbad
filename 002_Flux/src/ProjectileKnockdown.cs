/*
 * Knocks a projectile down when a listed attacker hits it. Awake hooks OnDamaged into every child
 * DamageZone. A qualifying hit drops the projectile, plays an optional effect and sound, and
 * flings it with a spin if it has a Rigidbody. Projectiles that have already damaged something are
 * left alone, and with killOnHit the projectile is despawned afterwards.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;

public class ProjectileKnockdown : MonoBehaviour
{
    public Projectile projectile;
    public string[] tags;
    public float hitStopDuration = 0f;
    public bool breakOnHit = false;
    public string knockdownEffectName = string.Empty;
    public string knockdownSoundName = string.Empty;
    public bool killOnHit = true;

    void Awake()
    {
        if (projectile == null)
        {
            projectile = GetComponent<Projectile>();
        }
        DamageZone[] zones = GetComponentsInChildren<DamageZone>();
        for (int i = 0; i < zones.Length; i++)
        {
            zones[i].source = transform;
            zones[i].OnDamaged += OnDamaged;
        }
    }

    void OnDamaged(GameObject source, DamageData damageData)
    {
        // A projectile that has already dealt damage cannot be knocked down.
        if (projectile == null || projectile.HasDamaged)
        {
            return;
        }
        bool shouldKnockdown = false;
        for (int i = 0; i < tags.Length; i++)
        {
            if (tags[i].Equals(source.tag))
            {
                shouldKnockdown = true;
                break;
            }
        }
        // Requires a source whose tag is in tags and a hit that can parry projectiles; an empty
        // tags array blocks every knockdown.
        if (source != null && damageData.canParryProjectiles && shouldKnockdown)
        {
            if (!string.IsNullOrEmpty(knockdownEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, knockdownEffectName, ActionEffectData.TriggerTime.Start, transform);
            }
            if (!string.IsNullOrEmpty(knockdownSoundName))
            {
                MasterAudio.PlaySound3DAndForget(knockdownSoundName, transform);
            }
            // With a Rigidbody, the body is made non-kinematic before Drop is called with its last
            // argument true; without one, Drop is called with false.
            Rigidbody rb = projectile.rigidbody;
            if(rb == null)
            {
                projectile.Drop(transform.position, 1.5f, Quaternion.identity, false, false);
            }
            else
            {
                rb.isKinematic = false;
                projectile.Drop(transform.position, 1.5f, Quaternion.identity, false, true);
            }
            if(rb != null)
            {
                Vector3 force = damageData.force;
                // Force X is given a floor of 2.5 in magnitude. Below 0.1 it is replaced by 2.5
                // pointing away from the hitter; otherwise it is raised to 2.5 keeping its sign.
                // The upward part adds knockup when that is at least 2.5, else 2.5, and the total
                // is scaled by 4. Force (1,0,0) with knockup 1 gives (2.5,2.5,0)*4 = (10,10,0).
                if(Mathf.Abs(force.x) < 0.1f)
                {
                    force = (transform.position.x > source.transform.position.x ? Vector3.right : -Vector3.right) * 2.5f;
                }
                else if(Mathf.Abs(force.x) < 2.5f)
                {
                    force.x = Mathf.Sign(force.x) * 2.5f;
                }
                if(damageData.knockup >= 2.5f)
                {
                    force += Vector3.up * damageData.knockup;
                }
                else
                {
                    force += Vector3.up * 2.5f;
                }
                force *= 4;
                rb.velocity = force;
                // The spin sign opposes the horizontal direction: moving left gives positive Z
                // spin and moving right gives negative, each between 55 and 85 in magnitude.
                if(force.x < 0)
                {
                    rb.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(55f, 85f));
                }
                else
                {
                    rb.angularVelocity = new Vector3(0, 0, -UnityEngine.Random.Range(55f, 85f));
                }
            }
            if (killOnHit)
            {
                projectile.Despawn();
            }
        }
    }
}
