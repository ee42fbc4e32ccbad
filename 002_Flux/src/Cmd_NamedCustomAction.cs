/*
 * Plays a named action's Start-time effects on the selected object, and can attach them to another
 * transform chosen with -t.
 */
using LunarPlugin;
using System;
using UnityEngine;

[CCommand("play_named_action", Description = "Triggers the selected object's named effect.")]
public class Cmd_NamedCustomAction : CPlayModeCommand {
    [CCommandOption(ShortName = "t", Description = "The name of the child object that is the effect target.")]
    private string target = string.Empty;

    public void Execute(string name) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        Transform parent = ObjectCommandData.primarySelection.transform;
        if (!string.IsNullOrEmpty(target)) {
            // A leading slash means an absolute scene path looked up with GameObject.Find, and if
            // nothing matches, parent becomes null rather than falling back to the selection.
            if (target.StartsWith("/")) {
                GameObject go = GameObject.Find(target);
                parent = go == null ? null : go.transform;
            } else {
                // Otherwise only direct children are searched and the first name match wins; with
                // no match, for example -t Muzzle when no child is named Muzzle, parent stays the
                // selection's own transform.
                for (int i = 0; i < ObjectCommandData.primarySelection.transform.childCount; i++) {
                    if (ObjectCommandData.primarySelection.transform.GetChild(i).name == target) {
                        parent = ObjectCommandData.primarySelection.transform.GetChild(i);
                        break;
                    }
                }
            }
        }

        NamedActionData.CreateAllActionEffects( ObjectCommandData.primarySelection, name, ActionEffectData.TriggerTime.Start, parent, false, Vector3.zero, Vector3.zero, true );
    }
}
