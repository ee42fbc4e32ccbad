/*
 * Hides the system cursor after the mouse stays still for hideTimeout seconds, and shows it again
 * once movement resets the timer. HideType decides whether the timer runs: always, never, or only
 * while sensor 0 has a gamepad. Update acts only while the input manager tracks the mouse.
 */
using UnityEngine;

public class MenuMouseHider : MonoBehaviour 
{
    public enum HideType
    {
        Always,     /// Will always hide when timer exceeded
        Never,      /// Never hides, but mouse must be visible before cursor initial control
        GamepadOnly /// Only control when gamepad present, in which case always hide
    }

    public HideType hideType = HideType.GamepadOnly;

    /// <summary>
    /// Unscaled seconds. For example, at 2.0 and 60 fps, about 120 still frames hide the cursor.
    /// </summary>
    public float hideTimeout = 2.0f;

    float hideTime = 0;


    // Use this for initialization
    void Start () 
    {
        if (hideType == HideType.Always)
        {
            Cursor.visible = false;
        }
        else if(hideType == HideType.GamepadOnly)
        {
            // A GamepadNum of zero or more counts as a gamepad on sensor 0.
            bool gamepadValid = SingletonResource<InputManager>.Instance.GetSensor(0).GamepadNum >= 0;
            if (gamepadValid)
            {
                Cursor.visible = false;
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (SingletonResource<InputManager>.Instance.TrackMouse)
        {
            Vector3 delta = SingletonResource<InputManager>.Instance.MouseDelta;
            if (hideType == HideType.Always)
            {
                // A move of under one unit on both axes counts as still, so small jitter lets the
                // timer run.
                if (Mathf.Abs(delta.x) >= 1 || Mathf.Abs(delta.y) >= 1)
                {
                    hideTime = 0;
                }
                else
                {
                    // Unscaled time keeps the timer running while the game is paused.
                    hideTime += Time.unscaledDeltaTime;
                }
            }
            else if (hideType == HideType.Never)
            {
                hideTime = 0;
            }
            else if(hideType == HideType.GamepadOnly)
            {
                // Is a gamepad plugged?
                bool gamepadValid = SingletonResource<InputManager>.Instance.GetSensor(0).GamepadNum >= 0;

                if (gamepadValid)
                {
                    if (Mathf.Abs(delta.x) >= 1 || Mathf.Abs(delta.y) >= 1)
                    {
                        hideTime = 0;
                    }
                    else
                    {
                        hideTime += Time.unscaledDeltaTime;
                    }
                }
                else
                {
                    hideTime = 0;
                }
            }


            // With Never, the timer stays zero, so a cursor hidden elsewhere is shown again.
            if (hideTime >= hideTimeout && Cursor.visible == true)
            {
                Cursor.visible = false;
            }
            else if(hideTime < hideTimeout && Cursor.visible == false)
            {
                Cursor.visible = true;
            }
        }
	}
}
