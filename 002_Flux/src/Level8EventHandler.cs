/*
 * When the current session is a CampaignSession flagged isBeast, Awake turns on every object in
 * wulverEnableObjects and turns off every object in wulverDisableObjects. Any other session leaves
 * the scene as it was built.
 */
using UnityEngine;

public class Level8EventHandler : MonoBehaviour
{
    public GameObject[] wulverEnableObjects;
    public GameObject[] wulverDisableObjects;

    // Constructors
    public Level8EventHandler()
    {
    }

    // Private Methods
    void Awake()
    {
        if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast)
        {
            for (int i = 0; i < wulverEnableObjects.Length; i++)
            {
                wulverEnableObjects[i].SetActive(true);
            }
            for (int i = 0; i < wulverDisableObjects.Length; i++)
            {
                wulverDisableObjects[i].SetActive(false);
            }
        }
    }
}
