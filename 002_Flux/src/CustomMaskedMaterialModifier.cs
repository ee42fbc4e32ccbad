/*
 * Supplies a UI Graphic, through IMaterialModifier, with a private copy of its base material that
 * carries sourceMaterial's shader keywords and properties. The copy is remade only when the base
 * material changes and is destroyed on replacement or in OnDestroy. Update clears the keyword
 * cache and dirties the Graphic's material every frame, in edit mode too, so the copy follows
 * edits to sourceMaterial.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CustomMaskedMaterialModifier : MonoBehaviour, IMaterialModifier
{
    public Material   sourceMaterial     = null;
    string[]          shaderKeywords     = null;
    Material          modifiedMaterial   = null;
    Material          modifiedBase       = null;

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        if (shaderKeywords == null)
        {
            if (sourceMaterial == null)
            {
                Debug.LogWarning("I need a material reference!", this);
            }
            else
            {
                shaderKeywords = sourceMaterial.shaderKeywords;
            }
        }

        if (modifiedMaterial == null || modifiedBase != baseMaterial)
        {
            ReleaseMaterial();
            modifiedMaterial = new Material(baseMaterial);
            // HideAndDontSave keeps the copy out of the hierarchy and out of scene saves, so
            // ReleaseMaterial has to destroy it explicitly.
            modifiedMaterial.hideFlags = HideFlags.HideAndDontSave;
            modifiedBase = baseMaterial;
        }
        modifiedMaterial.shaderKeywords = shaderKeywords;
        modifiedMaterial.CopyPropertiesFromMaterial(sourceMaterial);

        return modifiedMaterial;
    }

    void ReleaseMaterial()
    {
        if (modifiedMaterial != null)
        {
            if (Application.isPlaying)
                Destroy(modifiedMaterial);
            else
                DestroyImmediate(modifiedMaterial);
            modifiedMaterial = null;
        }
    }

    void OnDestroy()
    {
        ReleaseMaterial();
    }

    void Update()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            shaderKeywords = null;
            graphic.SetMaterialDirty();
        }
    }
}
