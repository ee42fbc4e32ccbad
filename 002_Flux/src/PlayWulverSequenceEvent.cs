/*
 * When fired, hands the owning sequence to the level's wulverSequenceReplacer. This happens only
 * in a campaign session with isBeast set and when both the level controller and the replacer
 * exist; otherwise nothing happens.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Play Wulver Sequence")]
[USequencerEvent("Sequence/Play Wulver Sequence")]
public class PlayWulverSequenceEvent : USEventBase {
    public override void FireEvent()
    {
        if (LevelController.Instance != null && GlobalVariables.gameSession is CampaignSession
            && (GlobalVariables.gameSession as CampaignSession).isBeast && 
			LevelController.Instance.wulverSequenceReplacer != null)
        {
			LevelController.Instance.wulverSequenceReplacer.StartReplacement(Sequence);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }
}
