/*
 * Animates one menu entry between a normal and a selected layout by polling which object the
 * EventSystem has selected. When that differs from the cached isSelected flag, each image's
 * current progress is measured with GetProgress and tweened toward 0 or 1 through MoveImage, so a
 * reversal resumes mid-path, and the highlight animators are switched to match. OnEnable forces a
 * near-instant resync after one skipped frame. While the entry stays selected, a lightning flash
 * plays on a panel after each random cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using System;

public class CampaignMenuItem : MonoBehaviour
{
    /// <summary>
    /// Both endpoints of one image's animation: a tween value of 0 means normalPosition and
    /// normalScale, and 1 means selectedPosition and selectedScale.
    /// </summary>
    [Serializable]
    public class MovingImage
    {
        public Image image;

        public Vector3 selectedScale = Vector3.one;
        public Vector3 normalScale = Vector3.one;

        public Vector2 selectedPosition = Vector2.zero;
        public Vector2 normalPosition = Vector2.zero;
    }

    public MovingImage[] movingImages;
    public float animationSpeed = 0.3f;
    public Animator[] highlightedAnimators;
	public RectTransform shakeTarget;

    public Graphic lightningPanel;
    public float lightningMinCooldown = 5f;
    public float lightningMaxCooldown = 8f;
    public LightningDefinition[] lightningDefinitions;
    private float lightningCooldown = 0f;

    private bool isSelected;
    private bool forceUpdate;
    private int updateWaitTime;

    // Use this for initialization
    void OnEnable()
    {
        forceUpdate = true;
        // Update decrements this before doing any work. Starting from 1 skips the first Update
        // after enabling (1 becomes 0) and runs on the second (0 becomes -1).
        updateWaitTime = 1;
        lightningCooldown = UnityEngine.Random.Range(lightningMinCooldown, lightningMaxCooldown);
    }

    void OnDisable()
    {
        // The animators go back on, so the item starts from its highlighted look. The first
        // processed Update turns them off again if the item is not selected.
        for (int i = 0; i < highlightedAnimators.Length; i++)
        {
            highlightedAnimators[i].enabled = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        updateWaitTime--;
        if (updateWaitTime >= 0)
        {
            return;
        }
        if (isSelected || forceUpdate)  
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != this.gameObject)
            {
                for (int i = 0; i < highlightedAnimators.Length; i++)
                {
                    highlightedAnimators[i].enabled = false;
                }
                iTween.Stop(this.gameObject);
                for (int i = 0; i < movingImages.Length; i++)
                {
                    // Current progress along the normal-to-selected path, so a reversed tween
                    // resumes where the last one stopped. Example: 30 units from normal on a 100
                    // unit path gives 0.3, tweened back to 0. If selected and normal positions are
                    // equal the progress is read from the scale instead.
                    float diff = GetProgress(movingImages[i]);
                    MoveImage(movingImages[i], diff, 0, forceUpdate ? 0.01f : animationSpeed);
                }
                isSelected = false;
            }
        }
        if (!isSelected || forceUpdate)
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == this.gameObject)
            {
                for (int i = 0; i < highlightedAnimators.Length; i++)
                {
                    highlightedAnimators[i].enabled = true;
                }
                LeanTween.cancel(this.gameObject);
                for (int i = 0; i < movingImages.Length; i++)
                {
                    float diff = GetProgress(movingImages[i]);
                    MoveImage(movingImages[i], diff, 1, forceUpdate ? 0.01f : animationSpeed);
                }
                isSelected = true;
            }
        }
        forceUpdate = false;

        if (isSelected)
        {
            lightningCooldown -= Time.unscaledDeltaTime;
            // The cooldown counts down in unscaled time only while selected, and it keeps going
            // below zero while no panel or definition is set. On expiry a new cooldown is drawn
            // from [min, max] and a randomly picked definition plays.
            if (lightningPanel != null && lightningDefinitions.Length > 0 && lightningCooldown <= 0f)
            {
                lightningCooldown = UnityEngine.Random.Range(lightningMinCooldown, lightningMaxCooldown);
                LightningDefinition def = lightningDefinitions[UnityEngine.Random.Range(0, lightningDefinitions.Length)];
                Keyframe lastKey = def.curve.keys[def.curve.keys.Length - 1];
                // The tween lasts as long as the curve's final key time. The panel alpha is half
                // the curve value, evaluated at the tween value as it runs from 0 to 1.
                float totalTime = lastKey.time;
                LeanTween.value(this.gameObject, (float val) =>
                {
                    float alpha = def.curve.Evaluate(val) * 0.5f;
                    lightningPanel.SetAlpha(alpha);
                }, 0f, 1f, totalTime);

            }
        }
    }

    private void MoveImage(MovingImage movingImage, float from, float to, float time)
    {
        RectTransform rt = movingImage.image.GetComponent<RectTransform>();
        // Position and scale are driven by the same eased value, so both reach their endpoints
        // together.
        LeanTween.value(this.gameObject, (float val, object obj) =>
        {
            RectTransform tempRt = obj as RectTransform;
            tempRt.anchoredPosition = Vector2.Lerp(movingImage.normalPosition, movingImage.selectedPosition, val);
            tempRt.localScale = Vector3.Lerp(movingImage.normalScale, movingImage.selectedScale, val);
        }, from, to, time).setEase(LeanTweenType.easeInQuad).setOnUpdateParam(rt);
        
    }

    /// <summary>
    /// Progress is measured as a distance, not a projection, so an image off the normal-to-selected
    /// line can give more than 1. With equal positions, scale is used instead: normal (1,1,1),
    /// selected (1.2,1.2,1.2) and current (1.1,1.1,1.1) give 0.5. When both paths are zero it
    /// returns 0.
    /// </summary>
    private static float GetProgress(MovingImage movingImage)
    {
        RectTransform rt = movingImage.image.GetComponent<RectTransform>();
        float path = Vector2.Distance(movingImage.selectedPosition, movingImage.normalPosition);
        if (path > 0f)
        {
            return Vector2.Distance(rt.anchoredPosition, movingImage.normalPosition) / path;
        }
        float scalePath = Vector3.Distance(movingImage.selectedScale, movingImage.normalScale);
        return scalePath > 0f ? Vector3.Distance(rt.localScale, movingImage.normalScale) / scalePath : 0f;
    }
}
