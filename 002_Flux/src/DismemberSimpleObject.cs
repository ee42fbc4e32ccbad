/*
 * Controls a falling severed piece until it lands. Start looks for nav mesh below and records its
 * area mask. FixedUpdate then clears horizontal x speed whenever the piece leaves that nav mesh,
 * and raycasts along the velocity as a second ground check beside OnCollisionEnter. Either path
 * calls GroundHit, which freezes the body, swaps to the grounded model, shakes it, plays sounds
 * and Land effects, and moves it to the contact height a frame later.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class DismemberSimpleObject : MonoBehaviour
{
    public GameObject normalObject;
    public GameObject groundedObject;

    public Rigidbody body;
    public Collider col;

    public string[] groundHitSoundNames;

    private bool hasHitGround;
    private bool spawnedOverNavMesh;
    private float currentTime;

    /// <summary>
    /// Stays -1 when no nav mesh is found. A negative mask returned by GetLayerMask becomes
    /// int.MaxValue, which sets every bit.
    /// </summary>
    private int spawnedNavMeshMask = -1;

    int layerMask = -1;

    private void Awake()
    {
        if (body == null)
        {
            body = this.GetComponent<Rigidbody>();
        }

        if (col == null)
        {
            col = this.GetComponent<Collider>();
        }

        // Both ground checks look only at the Default layer.
        layerMask = (1 << LayerMask.NameToLayer("Default"));
    }

    private void Start()
    {
        Vector3 hitPoint = Vector3.zero;

        // Casts from one unit above to ten units below the spawn point, against every nav mesh
        // area.
        if (NavUtils.Cast(transform.position + (Vector3.up), transform.position - (Vector3.up * 10.0f), int.MaxValue, 0.25f, out hitPoint))
        {
            spawnedOverNavMesh = true;

            spawnedNavMeshMask = NavUtils.GetLayerMask(hitPoint, 0.1f);

            if (spawnedNavMeshMask < 0)
                spawnedNavMeshMask = int.MaxValue;

            // With the nav mesh hit at y 0, an object at y 0.6 is moved down to 0, while one at y
            // 1.5 is left to fall.
            if (transform.position.y < (hitPoint.y + 1.0f))
            {
                transform.position = new Vector3(transform.position.x, hitPoint.y, transform.position.z);
            }
        }
        else
        {
            Debug.LogWarning("Dismember object failed to find nav mesh");
        }
    }

    private void Update()
    {
        // Used in OnCollisionEnter to ignore floor contacts in the first 0.1 seconds.
        currentTime += Time.deltaTime;
    }

    void FixedUpdate()
    {
        if (spawnedOverNavMesh && body != null)
        {
            Vector3 hitPoint = Vector3.zero;

            // Off the recorded nav mesh, only the x component is zeroed, so the piece keeps
            // falling and moving in z.
            if (!NavUtils.Cast(transform.position + (Vector3.up), transform.position - (Vector3.up * 10.0f), spawnedNavMeshMask, 0.25f, out hitPoint))
            {
                Vector3 targetVel = body.velocity;
                targetVel.x = 0;
                body.velocity = targetVel;
            }
        }

        if (!hasHitGround && body != null && !body.isKinematic)
        {
            // The ray starts three fixed steps behind the current position and runs four steps
            // along the velocity. At (0,-10,0) with a 0.02 step, it begins 0.6 above and ends 0.2
            // below.
            RaycastHit[] hits = Physics.RaycastAll(transform.position - body.velocity * Time.fixedDeltaTime * 3.0f, body.velocity.normalized, body.velocity.magnitude * Time.fixedDeltaTime * 4.0f, layerMask, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < hits.Length; ++i)
            {
                // A hit above the current position means the piece has already moved past that
                // surface.
                if (hits[i].point.y > transform.position.y)
                {
                    // The absolute value accepts near-horizontal surfaces that face either up or
                    // down.
                    if (Mathf.Abs(Vector3.Dot(hits[i].normal, Vector3.up)) > 0.5f)
                    {
                        Debug.Log("Setting the dismember object to grounded after raycast check");
                        hasHitGround = true;
                        GroundHit(hits[i].point.y);
                        break;
                    }
                }
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        int defaultMask = LayerMask.NameToLayer("Default");

        bool floorCollision = false;

        for (int i = 0; i < collision.contacts.Length; ++i)
        {
            // A dot above 0.75 means a contact normal within about 41° of straight up.
            if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.75f && collision.contacts[i].otherCollider.gameObject.layer == defaultMask)
            {
                floorCollision = true;
                break;
            }
        }

        if (currentTime >= 0.1f && floorCollision)
        {
            hasHitGround = true;

            // Starts at the object's own height, so only contacts below it lower the landing
            // height.
            float lowestY = transform.position.y;

            for (int i = 0; i < collision.contacts.Length; ++i)
            {
                if (collision.contacts[i].point.y < lowestY)
                {
                    lowestY = collision.contacts[i].point.y;
                }
            }

            GroundHit(lowestY);
        }
    }

    void GroundHit(float lowestY)
    {
        transform.rotation = Quaternion.identity;

        body.isKinematic = true;

        if (col != null)
            col.enabled = false;

        // normalObject must be set, because it is read before the null check below.
        GameObject activeObj = normalObject.gameObject;

        if (groundedObject != null)
        {
            if (normalObject != null)
            {
                normalObject.SetActive(false);
            }

            groundedObject.SetActive(true);

            activeObj = groundedObject.gameObject;
        }

        // The grounded model, when present, is the one that shakes; otherwise the normal model
        // does.
        ShakeEffect.Shake(activeObj, -Vector3.up * 0.15f, 12, 0.3f, 0.0f, ShakeEffect.ShakeTarget.Position);

        for (int i = 0; i < groundHitSoundNames.Length; ++i)
        {
            MasterAudio.PlaySound3DAndForget(groundHitSoundNames[i], transform);
        }

        CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Land, ActionEffectData.TriggerTime.Start, transform, new Vector3(), new Vector3(), true);

        Vector3 worldPos = transform.position;

        // The move to the contact height runs one frame later, in DelayedResetPosition.
        StartCoroutine(DelayedResetPosition(new Vector3(worldPos.x, lowestY, transform.position.z)));
    }

    IEnumerator DelayedResetPosition(Vector3 pos)
    {
        yield return null;
        transform.position = pos;

        ShakeEffect.Bounce(this.gameObject, -Vector3.up * 0.1f, 0.15f, 0.0f, ShakeEffect.ShakeTarget.Position);
    }
}
