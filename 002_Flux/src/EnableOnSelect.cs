/*
 * Each frame, enables component while this object is the EventSystem's current selection and
 * disables it otherwise, writing enabled only on a change; with no component or no current
 * EventSystem nothing happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EnableOnSelect : MonoBehaviour
{
    public MonoBehaviour       component   = null;

    void Update ()
    {
        if (component != null && EventSystem.current != null)
        {
            if (EventSystem.current.currentSelectedGameObject == this.gameObject && !component.enabled)
            {
                component.enabled = true;
            }
            else if (EventSystem.current.currentSelectedGameObject != this.gameObject && component.enabled)
            {
                component.enabled = false;
            }
        }
    }
}
