/*
 * Shows every cached sprite in the panel images while a loading graphic is visible, then hides the
 * panels and fades the graphic out. Start runs as a coroutine. It fills all panels from the sprite
 * array, waits one frame and repeats with the next batch. After the last batch it lowers the
 * graphic's alpha by the real seconds elapsed each frame.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class MainMenuSpriteLoader : MonoBehaviour
{
    public GameObject spritePanelParent;
    public Image[] spritePanels;
    public Sprite[] cachedSprites;
    public Graphic loadingGraphic;

    // Use this for initialization
    IEnumerator Start()
	{
       
        //display loading ui
        if (loadingGraphic != null)
        {
            loadingGraphic.gameObject.SetActive(true);
            loadingGraphic.SetAlpha(1.0f);
        }
        if (spritePanelParent != null)
            spritePanelParent.gameObject.SetActive(true);

        // This is the ceiling of sprites over panels. For example, 10 sprites and 4 panels give 2
        // plus 1 = 3 batches, and the last batch fills two panels and then breaks.
        int loopCount = cachedSprites.Length / spritePanels.Length;
        if (cachedSprites.Length % spritePanels.Length != 0)
            loopCount++;

        int spriteIndex = 0;
        for (int i = 0; i < loopCount; i++)
        {
            for (int j = 0; j < spritePanels.Length; j++)
            {
                if (spriteIndex >= cachedSprites.Length)
                    break;

                spritePanels[j].sprite = cachedSprites[spriteIndex];
                spriteIndex++;
            }
            yield return null;
        }

        if (spritePanelParent != null)
            spritePanelParent.gameObject.SetActive(false);

        if (loadingGraphic != null)
        {
            // Real time is used, so the fade ignores timeScale. Alpha drops one unit per second,
            // so a fade from full takes about a second.
            float lastTime = Time.realtimeSinceStartup;

            do
            {
                yield return null;
                loadingGraphic.SetAlpha(Mathf.Clamp01(loadingGraphic.color.a - (Time.realtimeSinceStartup - lastTime)));
                lastTime = Time.realtimeSinceStartup;
            }
            while (loadingGraphic.color.a > 0.0f);
        }

    }
}
