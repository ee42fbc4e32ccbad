/*
 * Prints one line per direct child of the selected object: the child's index, a dot, then the
 * child Transform's string form. Grandchildren are not visited.
 */
using LunarPlugin;
using LunarPluginInternal;
using System.Collections.Generic;

[CCommand("list_object_children", Description = "List all the children on the currently selected object.")]
public class Cmd_ListObjectChildren : CPlayModeCommand
{
    public void Execute()
    {
        if (ObjectCommandData.primarySelection == null)
        {
            PrintError("No object currently selected.");
            return;
        }

        var obj = ObjectCommandData.primarySelection;
        var fieldStrings = new List<string>();
        // With no children the loop adds nothing, so an empty array reaches Print.
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            fieldStrings.Add(i.ToString() + "." + obj.transform.GetChild(i));
        }
        Print(fieldStrings.ToArray());
    }
}
