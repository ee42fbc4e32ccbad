/*
 * Lists the instance fields of the selected object's components through reflection, either for
 * every component or only for the one named by the -c option. Execute turns the argument into
 * binding flags and picks the components. ListFields prints a header for each component followed
 * by its fields. AutoCompleteArgs offers the three accepted argument values.
 */
using LunarPlugin;
using LunarPluginInternal;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[CCommand("list_object_fields", Values = "public,private,all", Description = "List all the available fields on the currently selected object.")]
public class Cmd_ListObjectFields : CPlayModeCommand
{
    /// <summary>
    /// Empty by default, which lists every component; when set, the component is looked up by its
    /// type name.
    /// </summary>
    [CCommandOption(ShortName = "c")]
    private string component = string.Empty;

    public void Execute(string fieldType)
    {
        if (ObjectCommandData.primarySelection == null)
        {
            PrintError("No object currently selected.");
            return;
        }
        // Any value other than "private" or "all" keeps public fields only, including "public"
        // itself or an unknown word.
        var flags = BindingFlags.Public;
        if (fieldType == "private")
        {
            flags = BindingFlags.NonPublic;
        }
        else if (fieldType == "all")
        {
            flags = BindingFlags.Public | BindingFlags.NonPublic;
        }
        // GetFields returns nothing unless Instance or Static is included, so Instance is added
        // here and static fields stay out.
        flags = flags | BindingFlags.Instance;

        GameObject obj = ObjectCommandData.primarySelection;
        if (string.IsNullOrEmpty(component))
        {
            var comps = obj.GetComponents(typeof(Component));
            foreach (var item in comps)
            {
                ListFields(item, flags);
            }
        }
        else
        {
            var comp = obj.GetComponent(component);
            if (comp == null)
            {
                PrintError("Component \"" + component + "\" not found.");
                return;
            }
            ListFields(comp, flags);
        }
    }

    private void ListFields(Component comp, BindingFlags bindingFlags)
    {
        var fieldStrings = new List<string>();
        var fields = comp.GetType().GetFields(bindingFlags);
        foreach (var fi in fields)
        {
            // The colour follows IsPrivate, so protected and internal fields show green like
            // public ones.
            fieldStrings.Add((fi.Name + "(" + fi.FieldType.Name + ")").C(fi.IsPrivate ? ColorCode.Red : ColorCode.Green));
        }
        Print("Fields for " + comp.GetType().Name + ":");
        if (fieldStrings.Count > 0)
        {
            // Fewer than 20 entries print in one call; otherwise they go out in batches of ten, so
            // 25 fields print as 10, 10 and 5.
            if (fieldStrings.Count < 20)
            {
                Print(fieldStrings.ToArray());
            }
            else
            {
                while (fieldStrings.Count > 0)
                {
                    var numToPrint = Mathf.Min(10, fieldStrings.Count);
                    Print(fieldStrings.GetRange(0, numToPrint).ToArray());
                    fieldStrings.RemoveRange(0, numToPrint);
                }
            }
        }
    }

    protected override IList<string> AutoCompleteArgs(string commandLine, string token)
    {
        var re = new List<string>();
        var options = new string[] { "public", "private", "all" };
        foreach (var item in options)
        {
            // An empty token matches all three options; "p" matches both public and private.
            if (item.StartsWith(token))
                re.Add(item);
        }
        return re;
    }
}
