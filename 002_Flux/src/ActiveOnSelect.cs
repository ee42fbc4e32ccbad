/*
 * Each frame, activates target while this object is the EventSystem's current selection and
 * deactivates it otherwise, calling SetActive only on a change; with no target or no current
 * EventSystem nothing happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ActiveOnSelect : MonoBehaviour
{
    public GameObject  target = null;

    void Update ()
    {
        if (target != null && EventSystem.current != null)
        {
            if (EventSystem.current.currentSelectedGameObject == this.gameObject && !target.activeSelf)
            {
                target.SetActive(true);
            }
            else if (EventSystem.current.currentSelectedGameObject != this.gameObject && target.activeSelf)
            {
                target.SetActive(false);
            }
        }
    }
}
