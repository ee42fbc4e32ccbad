/*
 * Blurs the camera image with a separable Gaussian: copies the source into a temporary texture,
 * then runs blurIterations rounds of a vertical and a horizontal pass of shader, each into a fresh
 * temporary, and blits the result to destination. A blurSize of zero just copies the image
 * through.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class GaussianBlurEffect : MonoBehaviour
{
    public Shader shader;
    private Material _material;

    [Range(0, 10)]
    public float blurSize = 3.0f;
    [Range(1, 4)]
    public int blurIterations = 2;

    protected Material Material
    {
        get
        {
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

        var mat = Material;
        if (blurSize > 0.0f)
        {
            mat.SetVector("_Parameter", new Vector4(blurSize, -blurSize, 0.0f, 0.0f));

            source.filterMode = FilterMode.Bilinear;

            var rtW = source.width;
            var rtH = source.height;

            var rt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);

            Graphics.Blit(source, rt);

            // The sample spread grows by blurSize each round, so blurSize 3 with two iterations
            // uses 3 and then 6.
            for (var i = 0; i < this.blurIterations; i++)
            {
                var iterationOffs = (i * 1.0f * blurSize);
                mat.SetVector("_Parameter", new Vector4(blurSize + iterationOffs, -blurSize - iterationOffs, 0.0f, 0.0f));

                // vertical blur
                RenderTexture rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
                rt2.filterMode = FilterMode.Bilinear;
                Graphics.Blit(rt, rt2, mat, 0);
                // Each temporary is released as soon as the next one holds its result, so at most
                // two are held at a time.
                RenderTexture.ReleaseTemporary(rt);
                rt = rt2;

                // horizontal blur
                rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
                rt2.filterMode = FilterMode.Bilinear;
                Graphics.Blit(rt, rt2, mat, 1);
                RenderTexture.ReleaseTemporary(rt);
                rt = rt2;
            }

            Graphics.Blit(rt, destination);

            RenderTexture.ReleaseTemporary(rt);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }

    /// <summary>
    /// Destroys the lazily built material and clears the field so the Material getter rebuilds it
    /// when the effect is enabled again.
    /// </summary>
    void OnDisable()
    {
        if (_material)
        {
            DestroyImmediate(_material);
            _material = null;
        }
    }
}
