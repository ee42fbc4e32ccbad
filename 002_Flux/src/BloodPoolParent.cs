/*
 * Plays a spawn sound on Start. Once the rigidbody sleeps while blood is enabled, it plays a death
 * sound and lays down one blood pool that iTween grows from zero to bloodPoolMaxScale.
 */
using UnityEngine;
using System.Collections;

public class BloodPoolParent : MonoBehaviour {

    public GameObject bloodPoolPrefab;
    public Transform bloodPoolRoot;

    public float bloodPoolGrowSpeed = 1.0f;
    public float bloodPoolMaxScale = 0.25f;

    public float bloodPoolGrowDelay;

    Transform bloodPool;
    bool bloodPoolSpawned;

    new Rigidbody rigidbody;

    void Start()
    {
        // Update reads this rigidbody every frame, so the object needs a Rigidbody.
        rigidbody = GetComponent<Rigidbody>();

        AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Spawn);
        
    }

    void Update()
    {
        // bloodPoolSpawned keeps this to one pool, and one death sound, per object.
        if (bloodPoolPrefab != null && bloodPoolRoot != null && rigidbody.IsSleeping() && GlobalVariables.bloodEnabled && !bloodPoolSpawned)
        {
            bloodPoolSpawned = true;
            AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);

            SpawnBloodPool();
        }
    }

    void SpawnBloodPool()
    {
        // The pool starts 0.05 units along world forward from the root, laid flat by the 90° X
        // rotation.
        bloodPool = ((GameObject)Instantiate(bloodPoolPrefab, bloodPoolRoot.position + (Vector3.forward * 0.05f), Quaternion.Euler(90, 0, 0))).transform;

        // A random world yaw varies each pool, then a fixed 25° world tilt is added.
        bloodPool.Rotate(0.0f, Random.Range(0.0f, 359.0f), 0.0f, Space.World);
        bloodPool.Rotate(25.0f, 0.0f, 0.0f, Space.World);

        // Starting at zero scale makes the ScaleTo tween below grow the pool into view.
        bloodPool.localScale = Vector3.zero;

        GameObject go = bloodPool.gameObject;

        Hashtable args = new Hashtable();
        args.Add("scale", new Vector3(bloodPoolMaxScale, bloodPoolMaxScale, bloodPoolMaxScale));
        args.Add("delay", bloodPoolGrowDelay);
        args.Add("speed", bloodPoolGrowSpeed);

        iTween.ScaleTo(go, args);
    }
}
