/*
 * Shows the frame rate and screen resolution in a Text, switching it on or off each frame to
 * follow GlobalVariables.showFPS, and exposes the most recently awoken instance through a static
 * Instance that OnDestroy clears.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSHUDController : MonoBehaviour
{
    #region Singleton
    static private FPSHUDController inst = null;
    static public FPSHUDController Instance {
        get {
            return inst;
        }
    }
    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        inst = null;
    }
    #endregion

    #region Exposed to Inspector
    public Text text = null;
    #endregion

    #region Instance Variables & Unity Lifecycle
    private MeshRenderer meshRenderer;

    private float updateTime = 0.0f;
    public float updateRate  = 0.1f;

    public bool showResolution = true;
    private bool useAverageFPS = true;

    void Update()
    {
        if (text.gameObject.activeSelf && !GlobalVariables.showFPS)
        {
            text.gameObject.SetActive(false);
        }
        else if (!text.gameObject.activeSelf && GlobalVariables.showFPS)
        {
            text.gameObject.SetActive(true);
        }

        if (text.gameObject.activeSelf)
        {
            updateTime += Time.deltaTime;

            // A negative updateRate refreshes the text every frame. Otherwise it refreshes once
            // the accumulated time reaches updateRate, every 0.1 seconds by default.
            if (updateTime >= updateRate || updateRate < 0.0f)
            {
                updateTime = 0.0f;

                // A zero delta is skipped to avoid dividing by zero. Example: dt 0.02 gives "50 -
                // 1920/1080" on a 1920 by 1080 screen.
                float dt = (useAverageFPS ? Time.smoothDeltaTime : Time.deltaTime);
                if (dt > 0.0f)
                {
                    text.text = Mathf.RoundToInt(1.0f / dt).ToString() + " - " + Screen.width + "/" + Screen.height;
                }
            }
        }
    }
    #endregion

    #region Public Methods
    public bool UseAverageFPS {
        get { return useAverageFPS; }
        set { useAverageFPS = value; }
    }

    public bool Active {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }
    #endregion
}
