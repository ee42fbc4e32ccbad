/*
 * Stretches a sprite vertically so art laid out for 16:9 keeps its proportions at other aspect
 * ratios.
 */
using UnityEngine;

public class ScreenScaler : MonoBehaviour
{
    public tk2dSprite sprite;

    public bool runInEditor = false;
    public Vector2 targetScale = Vector2.one;

    private void Start()
    {
        // Skipped in the Windows and macOS editors unless runInEditor is set.
        if (runInEditor || (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor))
        {
            float ratio = (float)Screen.width / (float)Screen.height;
            // At 4:3 the ratio is 1.333, so the y scale becomes targetScale.y × 1.333; at 16:9 the
            // factor is 1.
            sprite.transform.localScale = new Vector3(targetScale.x, targetScale.y * (16f / 9f / ratio), 1f);
        }
    }
}
