/*
 * Prints the text of the selected object's Comment component, or "No comment" when that object
 * itself has none; children are not searched.
 */
using LunarPlugin;

[CCommand("print_object_comment", Description = "Prints out the comment string from the object if it has one.")]
public class Cmd_PrintObjectComment : CPlayModeCommand {
    public void Execute() {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        Comment comment = ObjectCommandData.primarySelection.GetComponent<Comment>();
        Print(comment == null ? "No comment" : comment.comment);
    }
}
