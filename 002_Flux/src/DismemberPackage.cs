/*
 * Breaks a package of pieces apart on Start. It plays a spawn sound, then detaches each child and
 * drops any Projectile. Each piece with a rigidbody gets the shared force as velocity and a random
 * spin, and the empty package is destroyed a frame later.
 */
using System.Collections;
using UnityEngine;

public class DismemberPackage : MonoBehaviour
{
    [HideInInspector]
    public Vector3 force = Vector3.zero;

    IEnumerator Start()
    {
        AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Spawn);

        // GetChild(0) is taken on each pass and the child is unparented at the end, so childCount
        // drops by one until the loop ends.
        while (transform.childCount > 0)
        {
            Transform t = transform.GetChild(0);

            Rigidbody setRigidbody = null;
            Projectile p = t.GetComponent<Projectile>();

            if (p != null)
            {
                p.dropOnStart = false;
                
                if (p.collider != null)
                    p.collider.enabled = true;

                if (p.rigidbody != null)
                {
                    p.rigidbody.isKinematic = false;

                    // A projectile's own rigidbody is preferred; the child's Rigidbody is looked
                    // up only when none was found here.
                    setRigidbody = p.rigidbody;
                    p.Drop(t.position, 1.5f, Quaternion.identity, false, true);
                }
                else
                {
                    p.Drop(t.position, 1.5f, Quaternion.identity, false, false);
                }
            }

            Weapon w = t.GetComponent<Weapon>();

            if (w != null)
            {
            }

            if (setRigidbody == null)
            {
                setRigidbody = t.GetComponent<Rigidbody>();
            }

            if (setRigidbody != null)
            {
                setRigidbody.velocity = force;

                // The spin sign follows the horizontal force: force.x below 0 gives +25 to +55
                // rad/s about Z, otherwise the same range negated.
                if(force.x < 0)
                    setRigidbody.angularVelocity = new Vector3(0, 0, Random.Range(25.0f, 55.0f));
                else
                    setRigidbody.angularVelocity = new Vector3(0, 0, -Random.Range(25.0f, 55.0f));
            }

            t.parent = null;
        }

        // Destruction waits one frame after all children have been detached.
        yield return null;

        Destroy(this.gameObject);
    }

}
