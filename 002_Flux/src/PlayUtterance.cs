/*
 * Makes a hero or an enemy speak an utterance of the chosen kind and tag. The target is the
 * triggering object or, when overrideTarget is set, the assigned target.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Audio/Play Utterance")]
public class PlayUtterance : TriggerHandler
{
    public bool overrideTarget = false;
    public GameObject target = null;
    public UtteranceTrigger utterance = UtteranceTrigger.Boast;
    public string utteranceTag = string.Empty;
    public bool waitForMessages = true;
    public bool waitForDialog = true;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        GameObject targetObj = overrideTarget ? target : other;
        HeroBrain heroBrain = targetObj == null ? null : targetObj.GetComponent<HeroBrain>();
        if (heroBrain != null)
        {
            // The coroutine runs on the brain itself and receives both wait flags. An object
            // carrying both brains starts one coroutine on each.
            heroBrain.StartCoroutine(heroBrain.WaitTriggerUtterance(utterance, utteranceTag, waitForMessages, waitForDialog));
        }
        EnemyBrain enemyBrain = targetObj == null ? null : targetObj.GetComponent<EnemyBrain>();
        if (enemyBrain != null)
        {
            enemyBrain.StartCoroutine(enemyBrain.WaitTriggerUtterance(utterance, utteranceTag, waitForMessages, waitForDialog));
        }
    }
}
