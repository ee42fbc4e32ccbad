using UnityEngine;

/// <summary>
/// Color zone.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class ColorZoneY : MonoBehaviour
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
        // Same as ColorZone, but the blend runs along world Y, bottom to top.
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
        // Stay restarts tracking after the last blend has ended.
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
        // Every colour effect under the camera system is driven, looked up again on each start.
        colorEffects = CameraSystem.Instance.GetComponentsInChildren<AmplifyColorEffect>();
        // Entering from below blends negative to positive; from above the LUTs are swapped.
        positiveBlend = obj.position.y < boxCollider.bounds.center.y;
        for (int i = 0; i < colorEffects.Length; i++)
        {
            // The LUT the object starts on is the base, with blend amount 0.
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
        // A destroyed object freezes the blend at its last value.
        if (updateInside && objectInside != null)
        {
            Bounds colliderBounds = boxCollider.bounds;
            Vector3 max = colliderBounds.max;
            Vector3 min = colliderBounds.min;
            Vector3 objectPosition = objectInside.position;

            // Inside zone
            if (objectPosition.y >= min.y && objectPosition.y <= max.y)
            {
                // Calculate percent
                float thisPercent = (objectPosition.y - min.y) / (max.y - min.y);

                // Positive is green to red, negative is red to green
                if (!positiveBlend)
                {
                    // Inverted when entered from above, so the bottom edge always shows the
                    // negative LUT.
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
                    // Leaving snaps to the LUT of the exit side, then updates stop.
                    if (positiveBlend)
                    {
                        if (objectPosition.y < min.y)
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
                        if (objectPosition.y < min.y)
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
