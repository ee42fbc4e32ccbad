/*
 * Holds inspector references for a profile panel; defines no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchProfilePanel : MonoBehaviour
{
    public RawImage icon;
    public Text displayNameText;
    public StateManager extrasParent;
    private float updateTime;
}
