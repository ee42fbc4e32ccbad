/*
 * Plays a grid texture as a flipbook by moving the main texture's offset and scale on the
 * renderer's material, which is cloned by default so other renderers are unaffected. Update looks
 * up the material lazily and tries again each frame until a renderer is found.
 */
using UnityEngine;

public class TextureSheetAnimation : MonoBehaviour
{
    public float uvX = 4f;
    public float uvY = 2f;

    public float fps = 24;

    public bool loop = true;
    public bool cloneMaterial = true;

    private Material mat;
    private float currentTime;
    private float uIndex;
    private float vIndex;

    public Material Mat
    {
        get { return mat; }
    }

    public float U
    {
        get { return uIndex; }
    }

    public float V
    {
        get { return vIndex; }
    }

    void Update()
    {
        if(mat == null)
        {
            Renderer ren = GetComponent<Renderer>();
            if(ren != null)
            {
                Material origMat = (ren.sharedMaterial == null) ? ren.material : ren.sharedMaterial;
                mat = cloneMaterial ? Instantiate(origMat) : origMat;
                if(cloneMaterial)
                {
                    ren.material = mat;
                }
            }
        }

        if(mat != null)
        {
            currentTime += TimeUtils.GetDeltaTime( TimeScaleType.World );
            // Example: with uvX 4, uvY 2 and fps 24, at 0.25 s the index is 6, so u is 2, v is 1
            // and the offset is (0.5, 0).
            int index = Mathf.FloorToInt(currentTime * fps);

            if( loop )
                index = index % Mathf.FloorToInt( uvX*uvY );

            // Without looping, updates stop after the last cell, which then stays on screen.
            if(loop || index < Mathf.FloorToInt( uvX * uvY ))
            {
                Vector2 size = new Vector2(1.0f / uvX, 1.0f / uvY);

                uIndex = Mathf.Floor(index % uvX);
                vIndex = Mathf.Floor(index / uvX);

                // Rows are counted from the top of the texture, so v = 0 has the highest y offset.
                Vector2 offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

                mat.SetTextureOffset("_MainTex", offset);
                mat.SetTextureScale("_MainTex", size);
            }
        }
    }
}
