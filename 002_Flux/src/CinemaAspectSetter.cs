/*
 * Each frame, edit mode included, sets ratioFitter's aspect ratio from the parent canvas's shape.
 * It then sets this object's height to half of the canvas height left over beyond targetRect, with
 * a minimum of 73. Canvas components are looked up lazily and cached.
 */
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class CinemaAspectSetter : MonoBehaviour
{
    public RectTransform targetRect;
    public AspectRatioFitter ratioFitter;

    private Canvas canvas;
    private RectTransform canvasRectTransform;
    private RectTransform myRectTransform;
    private CanvasScaler canvasScaler;

    void Update()
    {
        if (targetRect == null)
            return;
        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();
        if (canvas != null && canvasRectTransform == null)
            canvasRectTransform = canvas.GetComponent<RectTransform>();
        if (canvas != null && canvasScaler == null)
            canvasScaler = canvas.GetComponent<CanvasScaler>();
        if (myRectTransform == null)
            myRectTransform = GetComponent<RectTransform>();
        if (canvasRectTransform != null && myRectTransform != null)
        {
            float targetRatio = 1.85f;
            // Example: a canvas with a ratio of 1.33, below 1.5, gets 1.85; a canvas with a ratio
            // of 1.78 gets 2.35.
            if (canvasRectTransform.rect.width/canvasRectTransform.rect.height < 1.5f)
            {
                targetRatio = 1.85f;
            }
            else
            {
                targetRatio = 2.35f;
            }
            ratioFitter.aspectRatio = targetRatio;
            float height = targetRatio - canvasRectTransform.rect.width/canvasRectTransform.rect.height;
            // Example: a canvas height of 1080 with a targetRect of 800 gives 140; with a
            // targetRect of 1000, the result of 40 is raised to 73.
            myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max((canvasRectTransform.rect.height - targetRect.rect.height) * 0.5f, 73));
        }
    }
}
