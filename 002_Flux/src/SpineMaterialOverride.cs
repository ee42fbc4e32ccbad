/*
 * Registers this object's materials as a prioritized override with the SkeletonRenderer's override
 * manager. Update finds the renderer on the same object if none is assigned and registers once.
 * About every 0.25 s of unscaled time it checks that the manager still knows the override id, and
 * it registers a new override if the id is gone.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class SpineMaterialOverride : MonoBehaviour
{
    public Material[] materials;

    public SkeletonRenderer skeletonRenderer;

    public int overridePriority = 1;

    private int overrideId = -1;

    private SkeletonMaterialOverrideManager.MaterialOverride materialOverride;

    float overrideCheckTime = 0.0f;
    void OnEnable() {
        if (overrideId >= 0 && skeletonRenderer != null && skeletonRenderer.overrideManager != null) {
            skeletonRenderer.overrideManager.SetMaterialOverride(overrideId, materials);
        }
        // Starting at the interval makes the first Update after enabling run the presence check at
        // once.
        overrideCheckTime = 0.25f;
    }
    void Update()
    {
        if (skeletonRenderer == null) skeletonRenderer = GetComponent<SkeletonRenderer>();

        overrideCheckTime += Time.unscaledDeltaTime;

        if (skeletonRenderer != null && skeletonRenderer.overrideManager != null)
        {
            // The id is checked only every 0.25 s, but the first registration happens on any
            // frame.
            if (overrideId < 0 || (overrideCheckTime >= 0.25f && !skeletonRenderer.overrideManager.HasMaterialOverride(overrideId)))
            {
                materialOverride = skeletonRenderer.overrideManager.AddMaterialOverride();
                overrideId = materialOverride.id;
                materialOverride.priority = overridePriority;
                // The override gets a list copy, so later edits to materials reach the manager
                // only through OnEnable's SetMaterialOverride call.
                materialOverride.materials = new List<Material>(materials);
                skeletonRenderer.overrideManager.NotifyUpdated(materialOverride, true);
            }
        }
        if (overrideCheckTime >= 0.25f)
            overrideCheckTime = 0;
    }
}
