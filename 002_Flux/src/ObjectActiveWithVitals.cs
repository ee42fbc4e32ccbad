/*
 * Each frame, shows or hides a target object depending on whether the linked vitals are at full
 * health. HideAtFull switches the target off at full health and back on below it, and ShowAtFull
 * does the reverse; the activeSelf checks mean SetActive is called only when the state must
 * change.
 */
using UnityEngine;

public class ObjectActiveWithVitals : MonoBehaviour
{
    public enum HideType
    {
        HideAtFull,
        ShowAtFull
    }

    public HideType hideType;
    public Vitals vitals;
    public GameObject target;
    /// <summary>
    /// When false, the target is only ever switched off, never on, because every activation passes
    /// this value.
    /// </summary>
    public bool activate = true;
	// Update is called once per frame
	void Update () {
        if (target != null&&vitals != null)
        {
            if (hideType == HideType.HideAtFull)
            {
                if (vitals.Health >= vitals.maxHealth && target.activeSelf)
                {
                    target.SetActive(false);
                }
                else if (vitals.Health < vitals.maxHealth && !target.activeSelf)
                {
                    target.SetActive(activate);
                }

            }
            else if (hideType == HideType.ShowAtFull)
            {
                if (vitals.Health >= vitals.maxHealth && !target.activeSelf)
                {
                    target.SetActive(activate);
                }
                else if (vitals.Health < vitals.maxHealth && target.activeSelf)
                {
                    target.SetActive(false);
                }

            }
        }
    }
}
