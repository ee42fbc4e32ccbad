/*
 * Each frame, moves this RectTransform beside whichever selected UI element shares its parent,
 * shifted left or right by half the width of that element's child Text plus a fixed offset; with
 * no such selection it stays where it was.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextTransformPlacement : MonoBehaviour
{
    public enum PlacementType
    {
        Right,
        Left
    }

    public PlacementType placementType = PlacementType.Left;
    public Vector2 offset = Vector2.zero;

    RectTransform targetTransform;

    void Awake()
    {
        targetTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only siblings count, since their anchored positions share the same parent space and can
        // be added directly.
        if(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.parent == transform.parent)
        {
            Text targetText = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>();
            if(targetText != null)
            {
                float targetTextWidth = targetText.GetComponent<RectTransform>().rect.width;
                float targetTextHeight = targetText.GetComponent<RectTransform>().rect.height;

                RectTransform targetButtonTransform = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();

                Vector2 offsetPosition = offset;

                if(placementType == PlacementType.Left)
                {
                    // Example: a text 200 wide with offset (-10, 0) and Left placement lands at x
                    // -110 from the selected element's anchored position.
                    offsetPosition.x -= targetTextWidth * 0.5f;
                }
                else if(placementType == PlacementType.Right)
                {
                    offsetPosition.x += targetTextWidth * 0.5f;
                }

                targetTransform.anchoredPosition = targetButtonTransform.anchoredPosition + offsetPosition;
            }
        }
    }
}
