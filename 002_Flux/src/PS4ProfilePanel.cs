/*
 * A MonoBehaviour holding UI references for a profile icon, a display name and an extras parent,
 * plus two private fields, with no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PS4ProfilePanel : MonoBehaviour
{
    public RawImage icon;
    public Text displayNameText;
    public StateManager extrasParent;

    float updateTime = 0;

    bool changed = false;
}
