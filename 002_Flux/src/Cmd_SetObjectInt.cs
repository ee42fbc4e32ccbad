/*
 * Stores an integer in a named field of a named component on the selected object, searching public
 * and non-public instance fields by reflection. If the selection, component or field is missing,
 * an error is printed and nothing changes.
 */
using LunarPlugin;
using LunarPluginInternal;
using System.Reflection;

[CCommand("set_object_int", Description = "Sets the value of the named field on the selected object.")]
public class Cmd_SetObjectInt : CPlayModeCommand
{
    public void Execute(string componentType, string fieldName, int val)
    {
        if (ObjectCommandData.primarySelection == null)
        {
            PrintError("No object currently selected.");
            return;
        }

        var obj = ObjectCommandData.primarySelection;
        var comp = obj.GetComponent(componentType);
        if (comp == null)
        {
            PrintError("Component \"" + componentType + "\" not found.");
        }
        else
        {
            var field = comp.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                PrintError("Field \"" + fieldName + "\" not found.");
            }
            else
            {
                // The target field must be able to hold an int, or reflection refuses the write.
                field.SetValue(comp, val);
            }
        }
    }
}
