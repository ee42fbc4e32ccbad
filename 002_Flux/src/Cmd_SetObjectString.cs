/*
 * Assigns a string to a named field of a named component on the selected object, locating the
 * field by reflection among public and non-public instance fields. A missing selection, component
 * or field prints an error and leaves the object unchanged.
 */
using LunarPlugin;
using LunarPluginInternal;
using System.Reflection;

[CCommand("set_object_string", Description = "Sets the value of the named field on the selected object.")]
public class Cmd_SetObjectString : CPlayModeCommand
{
    public void Execute(string componentType, string fieldName, string val)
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
                // The field must accept a string, or reflection rejects the assignment.
                field.SetValue(comp, val);
            }
        }
    }
}
