/*
 * Lets a projectile be batted back. Awake hooks OnDamaged into every DamageZone under this object.
 * A qualifying hit re-tosses the projectile away from the hitter, hands it to the hitter as its
 * new source with a swapped damage tag, and can freeze it briefly along with the hitter. An
 * optional effect and sound play on deflection. currentTime advances each frame in world time, and
 * deflection stays off until it reaches canDeflectDelay.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;

public class ProjectileDeflection : MonoBehaviour
{
    public bool onlyDefaultOnce = true;
    public bool breakOnDeflect = false;
    public float parryMaxSpeed = 10;
    public float parryGravity = -10;
    public Projectile projectile;
    public string deflectionEffectName = string.Empty;
    public string deflectionSoundName = string.Empty;
    public float hitStopDuration = 0f;
    public float canDeflectDelay = 0f;
    public string[] tags;

    Vector3 startPos = Vector3.zero;

    private float currentTime = 0f;
    DamageZone[] damageZones;

    void Awake()
    {
        if (projectile == null)
        {
            projectile = GetComponent<Projectile>();
        }
        // Each zone reports this transform as its source. OnDestroy unhooks this same array, so
        // zones added later are never subscribed.
        damageZones = GetComponentsInChildren<DamageZone>();
        for (int i = 0; i < damageZones.Length; i++)
        {
            damageZones[i].source = base.transform;
            damageZones[i].OnDamaged += OnDamaged;
        }
    }

    void OnDestroy()
    {
        if(damageZones != null)
        {
            for (int i = 0; i < damageZones.Length; i++)
            {
                damageZones[i].OnDamaged -= OnDamaged;
            }
        }
    }

    void Update()
    {
        currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
    }

    void OnDamaged(GameObject source, DamageData damageData)
    {
        // Hits that arrive before canDeflectDelay of world time has passed, or after this
        // component is disabled, are ignored.
        if(gameObject == null || currentTime < canDeflectDelay || !enabled)
        {
            return;
        }
        bool shouldParry = false;
        // Only hitters whose tag is listed in tags can deflect; an empty tags array blocks every
        // deflection.
        for (int i = 0; i < tags.Length; i++)
        {
            if(tags[i].Equals(source.tag))
            {
                shouldParry = true;
                break;
            }
        }

        Projectile p = GetComponent<Projectile>();
        // The projectile's current owner cannot deflect it, and the hit itself must allow parrying
        // projectiles.
        if (source != null && source != p.source && damageData.canParryProjectiles && shouldParry)
        {
            // The projectile must be flying toward the hitter. With the hitter at x=5 and the
            // projectile at x=3 moving with velocity.x 4, sourceDir is -1 and targetDir is 1, so
            // it deflects. With velocity.x -4 both are -1 and nothing happens. A velocity.x of 0
            // counts as -1.
            int sourceDir = source.transform.position.x > transform.position.x ? -1 : 1;
            int targetDir = p.velocity.x > 0 ? 1 : -1;
            if (sourceDir != targetDir)
            {
                // Speed keeps the incoming magnitude, capped at parryMaxSpeed. Direction is only
                // the sign of the hit force's X, so the return starts purely horizontal under
                // parryGravity; a force.x of exactly 0 sends it right.
                float speed = Mathf.Min(p.velocity.magnitude, parryMaxSpeed);
                Vector3 direction = damageData.force.x >= 0 ? Vector3.right : -Vector3.right;
                Vector3 velocity = direction * speed;
                startPos = transform.position;
                p.gravity.y = parryGravity;
                p.Toss(velocity);

                // Any source not tagged Player makes the projectile target the Player.
                p.DamageTag = source.CompareTag("Player") ? "Enemy" : "Player";
                p.source = source;

                if (hitStopDuration > 0f)
                {
                    p.Pause(hitStopDuration);
                    // The hitter is told via SendMessage so it can pause too; a hitter without
                    // OnProjectilePause is not an error.
                    source.SendMessage("OnProjectilePause", hitStopDuration, SendMessageOptions.DontRequireReceiver);
                }
                if (!string.IsNullOrEmpty(deflectionEffectName))
                {
                    NamedActionData.CreateAllActionEffects(gameObject, deflectionEffectName, ActionEffectData.TriggerTime.Start, transform);
                }
                if (!string.IsNullOrEmpty(deflectionSoundName))
                {
                    MasterAudio.PlaySound3DAndForget(deflectionSoundName, transform);
                }
                AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Zinger);
                // With onlyDefaultOnce set, the component removes itself after the first
                // deflection, and its OnDestroy then unhooks the zones.
                if (onlyDefaultOnce)
                {
                    enabled = false;
                    Destroy(this);
                }
            }
        }
    }
}
