/*
 * Camera image effect that sends desaturation, threshold, threshold range and tint into a material
 * built from the shader, then blits the camera image through it each frame. The material is
 * created lazily, hidden and not saved, and destroyed when the component is disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class TransitionEffect : MonoBehaviour
{
    public Shader shader;

    [Range(0f, 1f)]
    public float desaturation;
    [Range(0f, 1f)]
    public float threshold;

    private Material _material;

    public Color tintColor = Color.gray;
    [Range(0f, 1f)]
    public float thresholdRange = 0.1f;

    protected Material Material
    {
        get
        {
            // Built on first access; OnRenderImage checks for a shader before reaching this
            // getter.
            if (_material == null)
            {
                _material = new Material(shader);
                _material.hideFlags = HideFlags.HideAndDontSave;
            }

            return _material;
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (shader == null)
        {
            return;
        }

        Material material = Material;
        material.SetFloat("_Desaturation", desaturation);
        material.SetFloat("_Threshold", threshold);
        material.SetFloat("_ThresholdRange", thresholdRange);
        material.SetColor("_TintColor", tintColor);
        Graphics.Blit(source, destination, material);
    }

    void OnDisable()
    {
        if (_material)
        {
            // Clearing the field lets the getter rebuild the material if the component is enabled
            // again.
            DestroyImmediate(_material);
            _material = null;
        }
    }
}
