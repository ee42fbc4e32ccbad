using UnityEngine;

/// <summary>
/// Color zone.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class ColorZone : MonoBehaviour
{
    /// <summary>
    /// Optional tag to filter events for.
    /// </summary>
    public string tagFilter = string.Empty;

    /// <summary>
    /// Target LUT to blend to.
    /// </summary>
    public Texture2D positiveLUT;

    /// <summary>
    /// Target LUT to blend from
    /// </summary>
    public Texture2D negativeLUT;

    /// <summary>
    /// Cached box collider
    /// </summary>
    private BoxCollider boxCollider;

    /// <summary>
    /// Is this zone affecting the collider object it?
    /// </summary>
    private bool updateInside;

    /// <summary>
    /// Object currently updated by the zone.
    /// </summary>
    private Transform objectInside;

    /// <summary>
    /// Color effects in child camera.
    /// </summary>
    private AmplifyColorEffect[] colorEffects;

    /// <summary>
    /// Is this a positive blend?
    /// </summary>
    private bool positiveBlend;
    
    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Awake()
    {
        // Cache components
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    public void OnTriggerEnter(Collider collider)
    {
        // Only one object is tracked per blend; others are ignored until it leaves.
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    public void OnTriggerStay(Collider collider)
    {
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    /// <summary>
    /// Start blending with the specified object and LUT settings.
    /// </summary>
    void StartBlend(Transform obj)
    {
        // Reset LUTs
        updateInside = true;
        objectInside = obj;
        // Every colour effect under the camera system is driven, looked up again each time a blend
        // starts.
        colorEffects = CameraSystem.Instance.GetComponentsInChildren<AmplifyColorEffect>();
        // The side of entry picks the direction: entering from the left blends from negative to
        // positive.
        positiveBlend = obj.position.x < boxCollider.bounds.center.x;
        for (int i = 0; i < colorEffects.Length; i++)
        {
            // Entering from the left starts on the negative LUT and blends toward the positive;
            // from the right the two are swapped.
            colorEffects[i].LutTexture = positiveBlend ? negativeLUT : positiveLUT;
            colorEffects[i].LutBlendTexture = positiveBlend ? positiveLUT : negativeLUT;
            colorEffects[i].BlendAmount = 0;
        }
    }
    
    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Update()
    {
        // Stops once the object is destroyed, leaving the blend where it was.
        if (updateInside && objectInside != null)
        {
            Bounds colliderBounds = boxCollider.bounds;
            Vector3 max = colliderBounds.max;
            Vector3 min = colliderBounds.min;
            Vector3 objectPosition = objectInside.position;

            // Inside zone
            if (objectPosition.x >= min.x && objectPosition.x <= max.x)
            {
                // Calculate percent
                float thisPercent = (objectPosition.x - min.x) / (max.x - min.x);

                // Positive is green to red, negative is red to green
                if (!positiveBlend)
                {
                    // When entering from the right the LUTs are swapped, so the amount is inverted
                    // to keep the left edge negative.
                    thisPercent = 1.0f - thisPercent;
                }

                // Blend to zone values
                for (int i = 0; i < colorEffects.Length; i++)
                {
                    colorEffects[i].BlendAmount = thisPercent;
                }
            }
            // Outside zone
            else
            {
                // Set to final value
                for (int i = 0; i < colorEffects.Length; i++)
                {
                    // Leaving sets each effect fully to the LUT on the exit side, whatever the
                    // entry side.
                    if (positiveBlend)
                    {
                        if (objectPosition.x < min.x)
                        {
                            colorEffects[i].BlendAmount = 0.0f;
                        }
                        else
                        {
                            colorEffects[i].BlendAmount = 1.0f;
                        }
                    }
                    else
                    {
                        if (objectPosition.x < min.x)
                        {
                            colorEffects[i].BlendAmount = 1.0f;
                        }
                        else
                        {
                            colorEffects[i].BlendAmount = 0.0f;
                        }
                    }
                }

                // Clear the flag so this update method stops
                updateInside = false;
            }
        }
    }
}
