/*
 * Turns a projectile's untargeted hit into an area blow. Awake subscribes to the Projectile's
 * OnHit and prepares one DamageData with knockdown flags. When OnHit reports no hit object,
 * DamageTrigger colliders near the slam point are filtered by depth and by the projectile's damage
 * tags. Each DamageZone owned by another transform is notified with a horizontal push away from
 * the slam. The effect and sound play only if something was hit, while the camera and HUD bounce
 * whenever both bounce values are positive.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ProjectileSlam : MonoBehaviour
{
    public Transform slamRoot;
    public float cameraBouncePower;
    public float cameraBounceDuration;
    public string slamEffectName = string.Empty;
    public string slamSoundName = string.Empty;
    public float slamDistX = 1f;
    public float slamDistZ = 1f;
    public float slamDamage = 10f;

    /// <summary>
    /// One instance is shared by every zone hit; only force changes per target, so the values set
    /// in Awake carry over.
    /// </summary>
    DamageData damageData = new DamageData();

    void Awake()
    {
        Projectile p = GetComponent<Projectile>();
        if (p != null)
        {
            p.OnHit += OnProjectileHit;
        }
        // slamDamage is copied once here, so changing it after Awake does not change the damage
        // dealt.
        damageData.baseDamage = slamDamage;
        damageData.hitStopDuration = 0f;
        damageData.knockup = 1.5f;
        damageData.shake = false;
        damageData.stunTime = 0f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.KnockbackBlock, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.StrongKnockdown, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
    }

    void OnProjectileHit(GameObject obj, Projectile projectile)
    {
        // Only a null hit object triggers the slam; hits reported on a specific object do nothing
        // here.
        if (obj == null)
        {
            bool didHit = false;
            int layerMask = (1 << LayerMask.NameToLayer("DamageTrigger"));
            // The sphere uses slamDistX as its radius on every axis, and the Z check below narrows
            // it to a band of depth around this object.
            Collider[] colliders = Physics.OverlapSphere(slamRoot == null ? transform.position : slamRoot.position, slamDistX, layerMask);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (Mathf.Abs(colliders[i].transform.position.z - transform.position.z) <= slamDistZ)
                {
                    // An empty damageTags array lets every collider tag through.
                    if (projectile.damageTags.Length > 0 && !projectile.HasDamageTag(colliders[i].tag))
                    {
                        continue;
                    }
                    DamageZone d = colliders[i].GetComponent<DamageZone>();
                    if (d != null && d.source != null && d.source != transform)
                    {
                        // Only the sign of X survives the flattening. A zone at offset (-2,1,3)
                        // gives (-1,0,0) and a force of (-4.5,0,0). A zone at the same X flattens
                        // to zero, and Normalize leaves it zero, so it gets no push.
                        Vector3 dirToHit = (colliders[i].transform.position - transform.position).normalized;
                        dirToHit.y = 0;
                        dirToHit.z = 0;
                        dirToHit.Normalize();
                        damageData.force = dirToHit * 4.5f;
                        d.NotifyDamage(gameObject, damageData, false);
                        didHit = true;
                    }
                }
            }

            if (didHit && !string.IsNullOrEmpty(slamEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, transform);
            }
            if (didHit && !string.IsNullOrEmpty(slamSoundName))
            {
                MasterAudio.PlaySound3DAndForget(slamSoundName, transform);
            }

            if (cameraBouncePower > 0 && cameraBounceDuration > 0)
            {
                // The camera target is bounced downward, and the HUD gets ten times the same
                // offset.
                Vector3 bounce = -Vector3.up * cameraBouncePower;
                ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounce, cameraBounceDuration, 0, ShakeEffect.ShakeTarget.Position);
                ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounce * 10f, cameraBounceDuration, 0, ShakeEffect.ShakeTarget.Position);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(slamRoot == null ? transform.position : slamRoot.position, new Vector3(slamDistX, 1f, slamDistZ));
    }
}
