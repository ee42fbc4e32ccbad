/*
 * Flashes a notice graphic and then fades it out. FlashNotice shows the graphic at full alpha with
 * a punch effect and resets the timer. Once noticeFadeDelay seconds of world time have passed,
 * Update lowers alpha each frame and hides the graphic at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class OffscreenHUDController : MonoBehaviour {
    public Image profileImage;
    public Graphic noticeGraphic;
    float fadeDelay;
    public float noticeFadeDelay = 2f;

    void Start() {
    }

    // Update is called once per frame
    void Update() {
        fadeDelay += TimeUtils.GetDeltaTime(TimeScaleType.World);
        if (fadeDelay >= noticeFadeDelay && noticeGraphic.gameObject.activeSelf) {
            if (noticeGraphic.color.a > 0f) {
                // Alpha drops one unit per world-time second, so after the 2-second default delay
                // a notice at alpha 1 fades in about one second.
                noticeGraphic.SetAlpha(noticeGraphic.color.a - TimeUtils.GetDeltaTime(TimeScaleType.World));
            } else {
                noticeGraphic.gameObject.SetActive(false);
            }
        }
    }

    public void FlashNotice() {
        noticeGraphic.gameObject.SetActive(true);
        noticeGraphic.SetAlpha(1f);
        iTween.PunchScale(noticeGraphic.gameObject, noticeGraphic.transform.localScale * 0.65f, 0.25f);
        iTween.PunchRotation(noticeGraphic.gameObject, (Random.value < 0.5f ? Vector3.forward : -Vector3.forward) * 20f,
            0.25f);
        fadeDelay = 0f;
    }
}
