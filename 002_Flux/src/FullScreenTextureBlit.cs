/*
 * Draws mainTexture over the whole view after its camera renders, as one white-tinted quad using
 * the shader's first pass.
 */
using UnityEngine;

public class FullScreenTextureBlit : MonoBehaviour
{
    public Shader shader;
    [HideInInspector]
    public Texture mainTexture;

    private Material _material;

    /// <summary>
    /// Built from shader on first use and hidden from scene saving; OnDisable destroys it and the
    /// next access rebuilds it.
    /// </summary>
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

    void OnDisable()
    {
        if (_material)
        {
            DestroyImmediate(_material);
        }
    }

    void OnPostRender()
    {
        if (shader == null || mainTexture == null)
        {
            return;
        }

        var mat = Material;
        mat.SetTexture("_MainTex", mainTexture);

        GL.PushMatrix();

        mat.SetPass(0);

        // Ortho space runs 0 to 1, so the quad below covers the viewport exactly.
        GL.LoadOrtho();

        GL.Begin(GL.QUADS);
        GL.Color(Color.white);
        GL.TexCoord2(0, 1);
        GL.Vertex3(0, 1, -1);

        GL.TexCoord2(1, 1);
        GL.Vertex3(1, 1, -1);

        GL.TexCoord2(1, 0);
        GL.Vertex3(1, 0, -1);

        GL.TexCoord2(0, 0);
        GL.Vertex3(0, 0, -1);

        GL.End();

        GL.PopMatrix();
    }
}
