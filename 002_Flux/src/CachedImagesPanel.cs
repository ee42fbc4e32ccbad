/*
 * Creates one child Image with alpha zero and assigns each cached sprite to it in turn, one per
 * frame. It then deactivates the whole panel after deactivateDelay seconds, but only when that
 * delay is above zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CachedImagesPanel : MonoBehaviour
{
    public Sprite[]     cachedSprites           = null;
    public float        deactivateDelay         = 0.0f;

    IEnumerator Start()
    {
        GameObject      go      = new GameObject("CachedImage");

        go.transform.SetParent(this.transform, false);
        go.transform.localPosition = Vector3.zero;

        Image   image = go.AddComponent<Image>();
        image.SetAlpha(0.0f);

        for (int i = 0; i < cachedSprites.Length; ++i)
        {
            image.sprite = cachedSprites[i];
            // Yielding on each pass spreads the sprites over frames, so five sprites take five
            // frames.
            yield return null;
        }

        if (deactivateDelay > 0.0f)
        {
            StartCoroutine(DelayedDeactivate());
        }
    }

    IEnumerator DelayedDeactivate()
    {
        yield return new WaitForSeconds(deactivateDelay);
        gameObject.SetActive(false);
    }
}
