using UnityEngine;

/// <summary>
/// Ambient Color zone.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class AmbientColorZone : MonoBehaviour
{
    /// <summary>
    /// Optional tag to filter events for.
    /// </summary>
    public string tagFilter = string.Empty;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color positiveEffectColor = Color.white;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color negativeEffectColor = Color.white;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color positiveForegroundColor;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color negativeForegroundColor;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color positiveBattlefieldColor;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color negativeBattlefieldColor;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color positiveBackgroundColor;

    /// <summary>
    /// Target ambient color to blend to.
    /// </summary>
    public Color negativeBackgroundColor;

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
        // Only one object is tracked at a time; others entering while a blend runs are ignored.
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
        // Stay restarts tracking after the previous object has left and the blend finished.
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    /// <summary>
    /// Start blending with the specified object.
    /// </summary>
    void StartBlend(Transform obj)
    {
        updateInside = true;
        objectInside = obj;
    }
    
    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Update()
    {
        // Blending is along world X only: left edge gives the negative colours, right edge the
        // positive ones.
        if (updateInside && objectInside != null && CameraSystem.Instance != null)
        {
            Bounds colliderBounds = boxCollider.bounds;
            Vector3 max = colliderBounds.max;
            Vector3 min = colliderBounds.min;
            Vector3 objectPosition = objectInside.position;

            if (objectPosition.x >= min.x && objectPosition.x <= max.x)
            {
                // For example min.x 0, max.x 10 and position 2.5 give t 0.25; a zero-width box
                // divides by zero.
                float t = (objectPosition.x - min.x) / (max.x - min.x);
                CameraSystem.Instance.backgroundAmbient = Color.Lerp(negativeBackgroundColor, positiveBackgroundColor, t);
                CameraSystem.Instance.battlefieldAmbient = Color.Lerp(negativeBattlefieldColor, positiveBattlefieldColor, t);
                CameraSystem.Instance.foregroundAmbient = Color.Lerp(negativeForegroundColor, positiveForegroundColor, t);
                CameraSystem.Instance.effectAmbient = Color.Lerp(negativeEffectColor, positiveEffectColor, t);
            }
            else
            {
                // Leaving the box snaps every channel to the colours on the side it left by, then
                // stops updating.
                if (objectPosition.x < min.x)
                {
                    CameraSystem.Instance.backgroundAmbient = negativeBackgroundColor;
                    CameraSystem.Instance.battlefieldAmbient = negativeBattlefieldColor;
                    CameraSystem.Instance.foregroundAmbient = negativeForegroundColor;
                    CameraSystem.Instance.effectAmbient = negativeEffectColor;
                }
                else
                {
                    CameraSystem.Instance.backgroundAmbient = positiveBackgroundColor;
                    CameraSystem.Instance.battlefieldAmbient = positiveBattlefieldColor;
                    CameraSystem.Instance.foregroundAmbient = positiveForegroundColor;
                    CameraSystem.Instance.effectAmbient = positiveEffectColor;
                }

                updateInside = false;
            }
        }
    }
}
