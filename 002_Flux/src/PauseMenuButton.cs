/*
 * Reveals a pause-menu divider with LeanTween tweens that ignore time scale, so the animation
 * still plays while the game is paused. All four tweens share the caller's delay and are bound to
 * this game object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuButton : MonoBehaviour
{
	public void AnimateDivider(float delay)
	{
		dividerMaskRect.sizeDelta = new Vector2(0f, 0f);
		dividerGlow.SetAlpha(0f);
		LeanTween.value(base.gameObject, delegate(float val)
		{
			dividerMaskRect.sizeDelta = new Vector2(val, 0f);
		}, 0f, width, 0.7f).setIgnoreTimeScale(true).setDelay(delay).setEase(LeanTweenType.easeOutQuad);
		LeanTween.value(base.gameObject, delegate(float val)
		{
			Vector2 anchoredPosition = dividerGlow.GetComponent<RectTransform>().anchoredPosition;
			anchoredPosition.x = val;
			dividerGlow.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
		}, 0f, width - 50f, 0.55f).setIgnoreTimeScale(true).setDelay(delay).setEase(LeanTweenType.easeOutQuad);
		// The glow flashes in to 0.65 alpha over 0.033 s, and the next tween fades it to 0
		// starting 0.4 s after the delay, while the 0.55 s slide is still easing.
		LeanTween.value(base.gameObject, delegate(float val)
		{
			dividerGlow.SetAlpha(val);
		}, 0f, 0.65f, 0.033f).setIgnoreTimeScale(true).setDelay(delay);
		LeanTween.value(base.gameObject, delegate(float val)
		{
			dividerGlow.SetAlpha(val);
		}, 0.65f, 0f, 0.066f).setIgnoreTimeScale(true).setDelay(delay + 0.4f);
	}

	public Image dividerImage;

	public Image dividerGlow;

	public RectTransform dividerMaskRect;

	public float width = 500f;
}
