/*
 * Serializable dismemberment data. DismemberPrefab describes one piece spawned from a bone or
 * position and can hold a preloaded, hidden, inactive instance of it. DismemberSlot groups such
 * pieces with the slots to toggle, bones to hide, objects to switch, effect hooks and tags.
 */
using System;
using UnityEngine;

[Serializable]
public class DismemberPrefab
{
    public bool spawnFromBone = true;
    public string boneName = string.Empty;
    public Vector3 localOffset = Vector3.zero;
    public Vector3 worldOffset = Vector3.zero;
    public bool attachToBone = false;
    public float localRotation;
    public float forceFactor = 1.0f;

    public GameObject prefab;
    /// <summary>
    /// Owned here until DetachPreloadedPrefab hands it off. Only DestroyPreloadedPrefab destroys
    /// it.
    /// </summary>
    private GameObject cachedObject;

    public GameObject CachedObject
    {
        get
        {
            return cachedObject;
        }
    }

    public void PreloadPrefab()
    {
        if (prefab != null)
        {
            // The copy is hidden from the hierarchy and inactive, so it stays invisible until a
            // caller takes it.
            cachedObject = (GameObject)GameObject.Instantiate(prefab);
            cachedObject.hideFlags = HideFlags.HideInHierarchy;
            cachedObject.SetActive(false);
        }
    }

    public void DestroyPreloadedPrefab()
    {
        if (cachedObject != null)
        {
            GameObject.Destroy(cachedObject);
            cachedObject = null;
        }
    }

    /// <summary>
    /// Drops the reference without destroying, so the caller becomes responsible for the instance.
    /// </summary>
    public void DetachPreloadedPrefab()
    {
        cachedObject = null;
    }
}

[Serializable]
public class DismemberSlot
{
    public float priority = 1.0f;
    
    public GoreSlotType slotType = GoreSlotType.Neck;

    public string[] enabledSlots;
    public string[] disabledSlots;
    public DismemberPrefab[] dismembers;

    public string[] hiddenBones;

    public bool spawnChunks = true;

    public bool disableDrops = false;

    public string[] tags;

    public GameObject[] activateObjects;
    public GameObject[] deactivateObjects;

    public Transform effectActionRoot;
    /// <summary>
    /// LastActionType means no custom action, and an empty effectNamedAction means no named one.
    /// </summary>
    public CustomActionData.ActionDataType effectCustomAction = CustomActionData.ActionDataType.LastActionType;
    public string effectNamedAction = string.Empty;

    /// <summary>
    /// Each arm or leg type maps to its category. Chest and Full map to themselves, and any other
    /// type, such as Neck, falls back to Chest.
    /// </summary>
    public GoreSlotCategory SlotCategory
    {
        get
        {
            switch (slotType)
            {
                case GoreSlotType.Arm1:
                case GoreSlotType.Arm2:
                    return GoreSlotCategory.Arm;
                case GoreSlotType.Leg1:
                case GoreSlotType.Leg2:
                    return GoreSlotCategory.Leg;
                case GoreSlotType.Chest:
                    return GoreSlotCategory.Chest;
                case GoreSlotType.Full:
                    return GoreSlotCategory.Full;
            }

            return GoreSlotCategory.Chest;
        }
    }

    /// <summary>
    /// Matching ignores case under the invariant culture; tags must not be null.
    /// </summary>
    public bool HasTag(string tag)
    {
        for (int i = 0; i < tags.Length; ++i)
        {
            if (string.Equals(tags[i], tag, System.StringComparison.InvariantCultureIgnoreCase))
                return true;
        }
        return false;
    }
}
