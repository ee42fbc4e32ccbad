using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fades sound (world or UI) based on proximity to specific objects.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class AmbientSoundZone : MonoBehaviour
{
    /// <summary>
    /// Optional tag to filter events for.
    /// </summary>
    public string tagFilter = string.Empty;

    /// <summary>
    /// Fade enumeration
    /// </summary>
    public enum FadeType { Constant, LinearDistance, QuadraticDistance};

    /// <summary>
    /// Fade type.
    /// </summary>
    public FadeType fadeType;

    /// <summary>
    /// Speed of per frame transition between volume levels.
    /// </summary>
    public float volumeUpdateSpeed = 10f;

    /// <summary>
    /// Minimum volume range.
    /// </summary>
    public float minVolume = 0f;

    /// <summary>
    /// Maximum volume range.
    /// </summary>
    public float maxVolume = 1f;

    /// <summary>
    /// Ambient audio sources.
    /// </summary>
    public AmbientAudioSource[] ambientSources;

    /// <summary>
    /// Trigger source object.
    /// </summary>
    private struct TriggerObject
    {
        /// <summary>
        /// Time counts seconds since this object was last reported inside the zone.
        /// </summary>
        public Transform transform;
        public float time;
    }

    /// <summary>
    /// List of triggers lingering in the zone.
    /// </summary>
    List<TriggerObject> triggers = new List<TriggerObject>();

    /// <summary>
    /// Cached target volume.
    /// </summary>
    float targetVolume;

    /// <summary>
    /// Cached box collider.
    /// </summary>
    private BoxCollider boxCollider;

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }
    
    /// <summary>
    /// Called by Unity.
    /// </summary>
    public void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            AddTriggerObject(collider.transform);
        }
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    public void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            AddTriggerObject(collider.transform);
        }
    }

    /// <summary>
    /// Returns true if the specified transform source exists in these triggers
    /// </summary>
    bool HasTriggerObject(Transform t)
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].transform == t)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the transform and sets the time to zero.
    /// </summary>
    void AddTriggerObject(Transform t)
    {
        // Update time if exists
        for (int i = 0; i < triggers.Count; i++)
        {
            // An object already in the list has its age reset instead of being added again, so
            // each transform appears once.
            if (triggers[i].transform == t)
            {
                TriggerObject obj = triggers[i];
                obj.time = 0;
                triggers[i] = obj;
                return;
            }
        }

        // Add new object otherwise
        TriggerObject triggerObject = new TriggerObject();
        triggerObject.transform = t;
        triggerObject.time = 0;
        triggers.Add(triggerObject);
    }

    /// <summary>
    /// Removes the specified object if it exists.
    /// </summary>
    void RemoveTriggerObject(Transform t)
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].transform == t)
            {
                triggers.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Updates the triggers.
    /// </summary>
    void UpdateTriggerObjects(out float closestDistance, float oldTime = 0.5f)
    {
        // Left at float.MaxValue when every entry is removed.
        closestDistance = float.MaxValue;

        int i = 0;
        while (i < triggers.Count)
        {
            // Cleanup
            if (triggers[i].transform == null || triggers[i].time > oldTime)
            {
                // The index is not advanced after removal, because the next entry has shifted into
                // this slot.
                triggers.RemoveAt(i);
            }
            // Update time otherwise
            else
            {
                TriggerObject triggerObject = triggers[i];
                // Unscaled time keeps aging correct when the game is paused or slowed.
                triggerObject.time += Time.unscaledDeltaTime;
                triggers[i] = triggerObject;

                // Distance is measured from this zone's position, not the box edge.
                float distance = Vector3.Distance(transform.position, triggerObject.transform.position);
                closestDistance = Mathf.Min(distance, closestDistance);

                i++;
            }
        }
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Update()
    {
        bool isInside = false;
        float closestDistance = float.MaxValue;
        
        // Process triggers
        if (triggers.Count > 0)
        {
            // Cleanup trigger list and gather variables
            UpdateTriggerObjects(out closestDistance);

            // Calculate position
            Bounds colliderBounds = boxCollider.bounds;
            // These bounds are unused; the fades below read the box size directly.
            Vector3 max = colliderBounds.max;
            Vector3 min = colliderBounds.min;

            // Mark state
            isInside = true;
        }
        
        // Target volume for blending
        targetVolume = isInside ? 1 : 0;
        // Constant fade keeps the target at full volume while anything is inside.
        if (isInside)
        {
            if (fadeType == FadeType.LinearDistance)
            {
                // For example distance 5 in a box 10 wide gives 0.5; Lerp clamps, so past the
                // width the target is 0.
                targetVolume = Mathf.Lerp(1, 0, closestDistance / boxCollider.bounds.size.x);
            }
            else if (fadeType == FadeType.QuadraticDistance)
            {
                // The squared distance is divided by the squared width, so distance 3 in a box
                // 10 wide gives 0.91.
                targetVolume = Mathf.Lerp(1, 0, (closestDistance * closestDistance) / (boxCollider.bounds.size.x * boxCollider.bounds.size.x));
            }
        }

        // Fade to zero during cutscenes
        if (LevelController.Instance != null && LevelController.Instance.CurrentState == LevelController.State.Cutscene)
        {
            // Cutscenes override every fade type and fade the sources to silence.
            targetVolume = 0;
        }

        // Process sources
        for (int i = 0; i < ambientSources.Length; i++)
        {
            AmbientAudioSource source = ambientSources[i];

            // Blend the volume towards target
            float newVolume = volumeUpdateSpeed < 0 ? targetVolume : Mathf.Lerp(source.Volume, targetVolume, Mathf.Clamp01(Time.unscaledDeltaTime * volumeUpdateSpeed));
            // Snapping within 0.01 of either end finishes the fade, which Lerp alone only nears;
            // it also keeps the volume within minVolume and maxVolume.
            if (newVolume < minVolume + 0.01f)
            {
                newVolume = minVolume;
            }
            else if (newVolume > maxVolume - 0.01f)
            {
                newVolume = maxVolume;
            }
            
            // Set volume
            source.Volume = newVolume;
        }
    }
}
