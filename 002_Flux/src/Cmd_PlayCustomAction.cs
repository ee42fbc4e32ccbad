/*
 * Parses a custom action type name and resolves an optional target transform the same way as
 * play_named_action. It then creates every effect for that action at Start time on the selected
 * object.
 */
using LunarPlugin;
using System;
using System.Collections.Generic;
using UnityEngine;

[CCommand("play_custom_action", Values = "Death,Spawn,Jump,Land,Run,DamagedLight,DamagedHeavy,Attack1,Attack2,Attack3,Custom1,Custom2,Custom3", Description = "Triggers the selected object's custom effect.")]
public class Cmd_PlayCustomAction : CPlayModeCommand {
    [CCommandOption(ShortName = "t", Description = "The name of the child object that is the effect target.")]
    private string target = string.Empty;

    public void Execute(string name) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        Transform parent = ObjectCommandData.primarySelection.transform;
        if (!string.IsNullOrEmpty(target)) {
            // Slash-prefixed targets are looked up from the scene root, and a miss leaves parent
            // null.
            if (target.StartsWith("/")) {
                GameObject go = GameObject.Find(target);
                parent = go == null ? null : go.transform;
            } else {
                for ( int i = 0; i < ObjectCommandData.primarySelection.transform.childCount; i++ ) {
                    if (ObjectCommandData.primarySelection.transform.GetChild(i).name == target) {
                        parent = ObjectCommandData.primarySelection.transform.GetChild(i);
                        break;
                    }
                }
            }
        }

        try {
            // Enum.Parse is case-sensitive here and also accepts numeric strings, so "0" selects
            // the enum member with value 0. Any parse or effect error is swallowed, and no console
            // message is printed.
            CustomActionData.ActionDataType actionType = ( CustomActionData.ActionDataType)Enum.Parse(typeof(CustomActionData.ActionDataType), name);
            CustomActionData.CreateAllActionEffects(ObjectCommandData.primarySelection, actionType, ActionEffectData.TriggerTime.Start, parent, Vector3.zero, Vector3.zero, true);
        } catch (Exception) {

        }
    }

    protected override IList<string> AutoCompleteArgs(string commandLine, string token) {
        List<string> args = new List<string>();
        // Autocomplete casts the integers 0 through 12 to the enum, the same count as the thirteen
        // names in the attribute's Values list, and keeps each name that starts with the token,
        // case included.
        for (int i = 0; i < 13; i++ ) {
            string val = ((CustomActionData.ActionDataType)i).ToString();
            if (val.StartsWith(token)) {
                args.Add(val);
            }
        }
        return args;
    }
}
