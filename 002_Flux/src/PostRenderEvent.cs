/*
 * Relays the camera's post-render callback to the PostRender delegate, and the flag skips any
 * nested call made while subscribers run.
 */
using UnityEngine;

public class PostRenderEvent : MonoBehaviour 
{
    public System.Action PostRender;

    bool inPostRender = false;
    
    void OnPostRender()
    {
        if (!inPostRender)
        {
            inPostRender = true;

            if (PostRender != null)
            {
                PostRender();
            }

            inPostRender = false;
        }
    }
}
