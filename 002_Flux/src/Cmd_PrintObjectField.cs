/*
 * Prints one field of a named component on the selected object, searching public and non-public
 * instance fields by reflection. A missing selection, component or field prints an error instead.
 */
using LunarPlugin;
using LunarPluginInternal;
using System.Reflection;

[CCommand("print_object_field", Description = "Prints the value of the named field on the selected object.")]
public class Cmd_PrintObjectField : CPlayModeCommand
{
    public void Execute(string componentType, string fieldName)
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
                var val = field.GetValue(comp);
                // Only a field declared exactly as string[] is printed element by element after a
                // header line. Any other type, other arrays included, goes through ToString, and a
                // null value prints as "null".
                if (field.FieldType.Equals(typeof(string[])))
                {
                    Print(fieldName + "=");
                    Print((string[])val);
                }
                else
                {
                    Print(fieldName + "=" + (val == null ? "null" : val.ToString()));
                }
            }
        }
    }
}
