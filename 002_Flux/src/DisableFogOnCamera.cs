/*
 * Turns scene fog off only while the attached camera renders and restores the previous setting
 * afterwards, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DisableFogOnCamera : MonoBehaviour {

    private bool _lastFogState;

    void OnPreRender()
    {
        _lastFogState = RenderSettings.fog;
        RenderSettings.fog = false;
    }

    void OnPostRender()
    {
        RenderSettings.fog = _lastFogState;
    }
}
