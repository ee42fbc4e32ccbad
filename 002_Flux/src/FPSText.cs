/*
 * Shows an exponentially smoothed frame rate to one decimal place, refreshed every 0.1 unscaled
 * seconds while GlobalVariables.showFPS is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSText : MonoBehaviour
{
    #region Exposed to Inspector
    public Text fpsText = null;
    #endregion
    #region Instance Variables & Unity Lifecycle
    private float fpsUpdateTime = 0.0f;
    private float avgFPS        = 30.0f;

    void Update()
    {
        if (GlobalVariables.showFPS && fpsText != null)
        {
            if (!fpsText.gameObject.activeSelf) { fpsText.gameObject.SetActive(true); }

            if (Time.unscaledDeltaTime > 0.0f) {
                // Each frame weighs the new sample at 10%. Example: average 30 and a 0.02 s frame
                // (50 fps) give 27 + 5 = 32. Unscaled time keeps the value meaningful when the
                // time scale is zero.
                avgFPS = avgFPS * 0.9f + (1.0f / Time.unscaledDeltaTime) * 0.1f;
            }

            // fpsUpdateTime starts at zero, so the first shown frame writes the text immediately.
            fpsUpdateTime -= Time.unscaledDeltaTime;
            if (fpsUpdateTime <= 0.0f)
            {
                fpsText.text = avgFPS.ToString("N1");
                fpsUpdateTime = 0.1f;
            }
        }
        else if (!GlobalVariables.showFPS && fpsText != null && fpsText.gameObject.activeSelf)
        {
            fpsText.gameObject.SetActive(false);
        }
    }
    #endregion
}
