/*
 * Passes the camera's source and destination render textures to the RenderImage delegate, skipping
 * nested calls.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class RenderImageEvent : MonoBehaviour 
{
    public System.Action<RenderTexture, RenderTexture> RenderImage;

    bool inRenderImage = false;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!inRenderImage)
        {
            inRenderImage = true;

            if (RenderImage != null)
            {
                RenderImage(source, destination);
            }
        }

        // Cleared on every exit, including a nested call that was skipped.
        inRenderImage = false;
    }
}
