/*
 * Drives a sun shafts effect's intensity from a tagged object's horizontal position across this
 * box collider. Contact starts tracking one object. Update interpolates from negativeIntensity at
 * the box's minimum x to positiveIntensity at its maximum x. Once the object passes either edge,
 * the end value is set and tracking stops until the next contact.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SunshaftIntensityZone : MonoBehaviour
{
    public string tagFilter = string.Empty;
    public float positiveIntensity = 0f;
    public float negativeIntensity = 0f;
    public UnityStandardAssets.ImageEffects.SunShafts sunshaft;

    private BoxCollider boxCollider;
    private bool updateInside = false;
    private Transform objectInside;

    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }

    public void OnTriggerEnter(Collider collider)
    {
        // While a blend is running, new contacts are ignored, so the first tracked object keeps
        // control.
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    public void OnTriggerStay(Collider collider)
    {
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    /// Tell us we are updating the values until the intensity is fully transitioned or until the object exits the collider
    private void StartBlend(Transform obj)
    {
        updateInside = true;
        objectInside = obj;
    }

    void Update()
    {
        // While sunshaft is unassigned nothing is written, but the blend stays pending.
        if (updateInside && objectInside != null && sunshaft != null)
        {
            Bounds b = boxCollider.bounds;
            Vector3 bl = b.max;
            Vector3 ur = b.min;

            Vector3 pos = objectInside.position;
            if (pos.x >= ur.x && pos.x <= bl.x)
            {
                float pct = (pos.x - ur.x) / (bl.x - ur.x);
                // Linear interpolation. Example: negative 0.5, positive 2 and pct 0.4 give (2 -
                // 0.5) × 0.4 + 0.5 = 1.1.
                sunshaft.sunShaftIntensity = (positiveIntensity - negativeIntensity) * pct + negativeIntensity;
            }
            else
            {
                if (pos.x < ur.x)
                {
                    sunshaft.sunShaftIntensity = negativeIntensity;
                }
                else
                {
                    sunshaft.sunShaftIntensity = positiveIntensity;
                }

                // Tracking ends here and restarts only on a new trigger contact.
                updateInside = false;
            }
        }
    }
}
