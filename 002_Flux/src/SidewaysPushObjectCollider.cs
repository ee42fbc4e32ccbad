/*
 * Nudges the rigidbodies of Weapon or Projectile objects sideways while they touch this collider,
 * on the first contact frame and on every frame the contact lasts. TryPushCollision turns the
 * collision's near-horizontal contacts into a flat push direction and point. PushBody then moves
 * the body a small step per frame and can put a temporary physics material on its collider, which
 * Update removes later. The last push direction and point are kept only for drawing in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class SidewaysPushObjectCollider : MonoBehaviour
{
    /// <summary>
    /// Optional material put on a pushed collider during the push; when null there is no swap and
    /// no timed reset.
    /// </summary>
    public PhysicMaterial pushingMaterial = null;
    public bool pushWeapons = true;
    public bool pushProjectiles = true;
    public bool pushAlongNormal = true;
    /// <summary>
    /// Push speed in world units per second, scaled by world delta time: 2.5 at a 0.02 s step moves
    /// 0.05 units per push.
    /// </summary>
    public float nudgeSpeed = 2.5f;

    private Vector3 lastPushPos = Vector3.zero;
    private Vector3 lastPushDir = Vector3.zero;

    private struct ColliderMaterial
    {
        public Collider collider;
        public float startTime;
    }
    List<ColliderMaterial> colliderMaterials = new List<ColliderMaterial>();

    void OnCollisionEnter(Collision collisionInfo)
    {
        TryPushCollision(collisionInfo);
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        TryPushCollision(collisionInfo);
    }

    void Update()
    {
        // remove any colliders with custom materials from our list after a while
        for(int idx = 0; idx < colliderMaterials.Count;)
        {
            // Clears the material 0.65 s after the last push, so a collider pushed at 10.0 s is
            // reset on the first Update after 10.65 s. idx is not advanced after RemoveAt, so the
            // entry that shifts into this slot is still checked.
            if(Time.time - colliderMaterials[idx].startTime > 0.65f)
            {
                Collider col = colliderMaterials[idx].collider;
                if(col != null)
                    col.material = null;
                colliderMaterials.RemoveAt(idx);
            }
            else
                idx++;
        }
    }

    void TryPushCollision(Collision collisionInfo)
    {
        Vector3 dir = Vector3.zero;
        Vector3 pos = Vector3.zero;
        int max = 0;
        bool valid = false;

        // With no contacts, this center-to-center offset flattened onto the ground plane becomes
        // the push direction, and pos stays at zero.
        dir = collisionInfo.transform.position - transform.position;
        dir.y = 0;

        if(collisionInfo.contacts.Length > 0)
        {
            Vector3 norm = Vector3.zero;
            for(int idx = 0; idx < collisionInfo.contacts.Length; ++idx)
            {
                // Keeps only contacts whose normal is within 30 degrees of horizontal (absolute
                // cosine to up of 0.5 or less), so floor and ceiling hits push nothing.
                if(Mathf.Abs(Vector3.Dot(collisionInfo.contacts[idx].normal, Vector3.up)) <= 0.5f)
                {
                    valid = true;
                    ++max;
                }
                else continue;

                pos += collisionInfo.contacts[idx].point;
                norm += collisionInfo.contacts[idx].normal;
            }

            if(!valid || max == 0)
            {
                return;
            }

            pos /= max;
            norm /= max;

            // Uses either the averaged contact normal, reversed and flattened, or the flat
            // direction from this object's center to the averaged contact point.
            if(pushAlongNormal)
            {
                dir = -norm;
                dir.y = 0;
            }
            else
            {
                dir = pos - transform.position;
                dir.y = 0;
            }
        }

        // trigger the push
        dir.Normalize();

        // The weapon and projectile checks are independent, so an object that has both components
        // is pushed twice in one call.
        if(pushWeapons)
        {
            Weapon weapon = collisionInfo.transform.GetComponent<Weapon>();
            if(weapon != null)
            {
                PushBody(weapon.rigidbody, collisionInfo.collider, dir, pos);
                lastPushPos = pos;
                lastPushDir = dir;
            }
        }
        if(pushProjectiles)
        {
            Projectile projectile = collisionInfo.transform.GetComponent<Projectile>();
            if(projectile != null)
            {
                PushBody(projectile.rigidbody, collisionInfo.collider, dir, pos);
                lastPushPos = pos;
                lastPushDir = dir;
            }
        }
    }

    void PushBody(Rigidbody rb, Collider collider, Vector3 dir, Vector3 pos)
    {
        // Kinematic bodies are moved through their transform in world space; dynamic bodies are
        // woken and moved with MovePosition.
        Vector3 nudge = dir.normalized * nudgeSpeed * TimeUtils.GetDeltaTime(TimeScaleType.World);
        {
            if(rb.isKinematic)
            {
                rb.transform.Translate(nudge, Space.World);
            }
            else
            {
                rb.WakeUp();
                rb.MovePosition(rb.position + nudge);

                // When Z position is frozen, the z part is also applied straight to the transform,
                // in local space because Translate defaults to Space.Self.
                if((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0)
                {
                    rb.transform.Translate(Vector3.forward * nudge.z);
                }
            }

            if(pushingMaterial != null)
            {
                collider.material = pushingMaterial;
                
                // check if the material is already being modified
                bool found = false;
                // A repeated push refreshes the existing entry's time instead of adding a second
                // one, so the material stays until 0.65 s after the latest push.
                for(int idx = 0; idx < colliderMaterials.Count; ++idx)
                {
                    if(colliderMaterials[idx].collider == collider)
                    {
                        ColliderMaterial cm = colliderMaterials[idx];
                        cm.startTime = Time.time;
                        colliderMaterials[idx] = cm;
                        found = true;
                        break;
                    }
                }
                // not found, add it to the list
                if(!found)
                {
                    ColliderMaterial cm = new ColliderMaterial();
                    cm.collider = collider;
                    cm.startTime = Time.time;
                    colliderMaterials.Add(cm);
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(lastPushPos, lastPushPos + lastPushDir);
    }

}
