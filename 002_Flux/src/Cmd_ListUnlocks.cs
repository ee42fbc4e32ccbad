/*
 * Console command that prints every unlock ID from UnlockManager together with its type and lock
 * state.
 */
using LunarPlugin;

[CCommand("list_unlocks", Description = "Lists the IDs of all the unlocks.")]
public class Cmd_ListUnlocks : CPlayModeCommand {
    public void Execute() {

        string[] unlocks = UnlockManager.Instance.GetUnlocks();

        for (int i = 0; i < unlocks.Length; ++i) {
            // Rewrites the array entry in place to id(type)=locked or id(type)=unlocked. The
            // original id is read before it is overwritten.
            unlocks[i] = unlocks[i] + "(" + UnlockManager.Instance.GetUnlockType(unlocks[i]) + ")=" + (UnlockManager.Instance.IsLocked(unlocks[i]) ? "locked":"unlocked");
        }

        Print(unlocks);
    }
}
