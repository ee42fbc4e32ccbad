/*
 * Sequencer event that, in play mode only, shows one line of a named dialog as a caption above the
 * target for the event's Duration. The line text depends on which player character speaks, so the
 * character is read from a HeroBrain, else from an EnemyBrain that is a PlayerAllyBrain, else from
 * PlayerCharacter.LastCharacter.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Overhead Dialog Line")]
[USequencerEvent("Dialog/Show Overhead Dialog Line")]
public class ShowOverheadDialogLineSequenceEvent : PlayerTargetSequenceEvent
{

    public int lineIndex;
    public string dialogName = string.Empty;

    public override void FireEvent()
    {
        if (Application.isPlaying)
        {
            GameObject target = GetTarget();
            // Targets that are inactive in the hierarchy get no caption.
            if (!target.activeInHierarchy)
            {
                return;
            }

            PlayerCharacter targetCharacter = PlayerCharacter.LastCharacter;

            HeroBrain targetHero = target.GetComponent<HeroBrain>();
            if (targetHero != null)
            {
                targetCharacter = targetHero.playerCharacterType;
            }

            EnemyBrain targetEnemy = null;

            if (targetHero == null)
            {
                targetEnemy = target.GetComponent<EnemyBrain>();

                if (targetEnemy != null && targetEnemy is PlayerAllyBrain)
                {
                    targetCharacter = (targetEnemy as PlayerAllyBrain).playerCharacterType;
                }
            }

            DialogDefinition dialog = SceneManagerResource<DialogSystem>.Instance.FindDialog(dialogName);
            // An unknown dialogName shows nothing.
            if (dialog != null)
            {
                // lineIndex indexes dialog.lines directly, so it must lie within that array.
                DialogDefinition.DialogTargetLine targetLine = dialog.lines[lineIndex].GetTargetLine(targetCharacter);
                SingletonResource<PromptManager>.Instance.CreateCaptionPrompt(target, targetLine.text, Vector3.zero, Duration, string.Empty);
            }
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
}
