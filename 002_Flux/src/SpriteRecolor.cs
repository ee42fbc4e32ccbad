/*
 * Replaces the object's renderer material with one built from a shader, copies the original
 * material's main texture onto it and sets one or two hue lookup textures. The same update runs
 * from LateUpdate in play mode and from OnWillRenderObject in the editor. In play mode the
 * material is handed to the skeleton renderer's override manager as a priority-100 override; in
 * edit mode it is assigned directly as the shared material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteRecolor : MonoBehaviour
{
    public SkeletonRenderer targetRenderer;

    public Shader targetShader;
    public Texture2D hueTexture;
    public Texture2D hueTexture2;

    public Material targetMaterial;
    public Material origMaterial;

    private Renderer targetMeshRenderer;

    private SkeletonMaterialOverrideManager.MaterialOverride materialOverride;
    /// <summary>
    /// Holds -1 until an override is added and its id is stored here.
    /// </summary>
    private int overrideId = -1;

    void LateUpdate()
    {
        if (Application.isPlaying)
        {
            DoUpdate();
        }
    }

    void OnWillRenderObject()
    {
        if (!Application.isPlaying)
        {
            DoUpdate();
        }
    }

    private void DoUpdate()
    {
        if (targetRenderer != null)
        {
            if (targetMeshRenderer == null)
            {
                targetMeshRenderer = gameObject.GetComponent<Renderer>();
                // Returns right after caching the renderer, so material setup only begins on the
                // next update.
                return;
            }

            // A material is built from the shader only when none was assigned. In either branch
            // the renderer's current shared material is recorded as the original, but only while
            // none has been recorded yet.
            if (targetMaterial == null && targetShader != null)
            {
                targetMaterial = new Material(targetShader);
                origMaterial = targetMeshRenderer.sharedMaterial;
            }
            else if (origMaterial == null)
            {
                origMaterial = targetMeshRenderer.sharedMaterial;
            }

            if (targetMaterial != null && origMaterial != null)
            {
                // copy original properties to new material
                targetMaterial.SetTexture("_HueTex", hueTexture);
                if (hueTexture2 != null)
                {
                    targetMaterial.SetTexture("_HueTex2", hueTexture2);
                }

                // Runs on every update, so the new material keeps following the original's main
                // texture.
                targetMaterial.mainTexture = origMaterial.mainTexture;

                if (Application.isPlaying)
                {
                    // An override is added only when the manager doesn't report the stored id, so
                    // repeated updates don't keep stacking overrides.
                    if (targetRenderer.overrideManager != null && !targetRenderer.overrideManager.HasMaterialOverride(overrideId))
                    {
                        materialOverride = targetRenderer.overrideManager.AddMaterialOverride();
                        overrideId = materialOverride.id;
                        materialOverride.priority = 100;
                        materialOverride.materials.Add(targetMaterial);
                        targetRenderer.overrideManager.NotifyUpdated(materialOverride, true);
                    }
                }
                else
                {
                    // Edit mode bypasses the override manager and writes the shared material
                    // directly.
                    var renderer = gameObject.GetComponent<Renderer>();
                    renderer.sharedMaterial = targetMaterial;
                }
            }
        }
    }
}
