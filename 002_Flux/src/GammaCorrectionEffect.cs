using UnityEngine;
using PathologicalGames;

[AddComponentMenu("Image Effects/Gamma Correction")]
public class GammaCorrectionEffect : MonoBehaviour
{
    public Camera camera = null;                // This is a reference to the camera that GammaCorrection is attached to
    public Shader shader = null;

    public float gammaCorrectMin = 0.6f;
    public float gammaCorrectMax = 2.0f;

    private float _gammaCorrection = 1.0f;
    private Material _material = null;

    /// <summary>
    /// Values are clamped to the min and max range on set; with defaults, 3 is stored as 2.
    /// </summary>
    public float GammaCorrection
    {
        get
        {
            return _gammaCorrection;
        }

        set
        {
            _gammaCorrection = Mathf.Clamp(value, gammaCorrectMin, gammaCorrectMax);
        }
    }

    void Start()
    {
        _material = new Material(shader);
    }

    // Called by the camera when the image has been rendered
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The shader gets the reciprocal, so a correction of 2 sends 0.5.
        _material.SetFloat("_Gamma", 1.0f / GammaCorrection);
        ImageEffects.BlitWithMaterial(_material, source, destination);
    }
}
