/*
 * A pair of commands sets and prints the uses counter on the selected object, looking first for a
 * Weapon component and then for a Projectile.
 */
using LunarPlugin;

[CCommand("set_uses", Description = "Changes the uses of the select weapon or projectile.")]
public class Cmd_SetUses : CPlayModeCommand {
    public void Execute(int count) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("Selection is null.");
            return;
        }

        Weapon weapon = ObjectCommandData.primarySelection.GetComponent<Weapon>();
        Projectile projectile = ObjectCommandData.primarySelection.GetComponent<Projectile>();
        // If an object has both components, only the Weapon is changed, and print_uses reports
        // that same Weapon value.
        if ( weapon != null ) {
            // The count is stored as given with no range check, so zero and negative values are
            // written too.
            weapon.uses = count;
        } else if ( projectile != null ) {
            projectile.uses = count;
        } else {
            PrintError("Selected object is not a weapon or projectile");
        }
    }
}

[CCommand("print_uses", Description = "Prints out the current number of weapon uses.")]
public class Cmd_PrintUses : CPlayModeCommand {
    public void Execute() {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("Selection is null.");
            return;
        }
        Weapon weapon = ObjectCommandData.primarySelection.GetComponent<Weapon>();
        Projectile projectile = ObjectCommandData.primarySelection.GetComponent<Projectile>();
        if (weapon != null) {
            Print(weapon.uses.ToString());
        } else if (projectile != null) {
            Print(projectile.uses.ToString());
        } else {
            PrintError("Selected object is not a weapon or projectile");
        }
    }
}
