/*
 * Relays the camera's pre-render callback to the PreRender delegate, ignoring any re-entrant call
 * made while it runs.
 */
using UnityEngine;

public class PreRenderEvent : MonoBehaviour 
{
    public System.Action PreRender;

    bool inPreRender = false;

    void OnPreRender()
    {
        if (!inPreRender)
        {
            inPreRender = true;

            if (PreRender != null)
            {
                PreRender();
            }

            inPreRender = false;
        }
    }
}
