/*
 * On enable, destroys or deactivates its object, as destroyObject selects, when the current
 * session is an arcade campaign session.
 */
using UnityEngine;

public class HideIfArcade : MonoBehaviour {
    public bool destroyObject = true;

    void OnEnable()
    {
        if (GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isArcade)
        {
            if (destroyObject)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
