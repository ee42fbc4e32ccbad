/*
 * Two console commands that add unlock overrides through UnlockManager. unlock_all covers every
 * unlock, or only those of one UnlockType chosen with the t option. unlock takes a single ID and
 * completes IDs by prefix.
 */
using LunarPlugin;

using System.Collections.Generic;

[CCommand("unlock_all", Description = "Unlocks based on a given type or all if none given.")]
public class UnlockAll : CPlayModeCommand
{
    /// <summary>
    /// Stays empty unless the option is given, and empty makes Execute override every unlock
    /// regardless of type.
    /// </summary>
    [CCommandOption(ShortName = "t", Values = "Level,Character,Tablet,Media,Unknown")]
    string type = string.Empty;

	public void Execute()
	{
        UnlockType unlockType = UnlockType.Unknown;
        if (!string.IsNullOrEmpty(type)) {
            // Enum.Parse here is case-sensitive, so the text must match an UnlockType name
            // exactly, such as Level. A name that matches none makes it throw.
            unlockType = (UnlockType)System.Enum.Parse(typeof(UnlockType), type);
        }

        string[] unlocks = UnlockManager.Instance.GetUnlocks();

        for(int i = 0; i < unlocks.Length; ++i) {
            // With no type given, the first test alone passes each unlock. Otherwise only unlocks
            // whose type equals the parsed value are overridden.
            if (string.IsNullOrEmpty(type) || UnlockManager.Instance.GetUnlockType(unlocks[i]) == unlockType) {
                UnlockManager.Instance.AddUnlockOverride(unlocks[i]);
            }
        }
    }
}

[CCommand("unlock", Description = "Unlocks based on the given name.")]
public class Unlock : CPlayModeCommand {
    public void Execute(string id) {
        UnlockManager.Instance.AddUnlockOverride(id);
    }

    protected override IList<string> AutoCompleteArgs(string commandLine, string token) {
        string[] unlocks = UnlockManager.Instance.GetUnlocks();

        List<string> unlockList = new List<string>();
        foreach (var unlock in unlocks) {
            // Case-sensitive prefix match; an empty token returns every unlock ID.
            if (unlock.StartsWith(token)) {
                unlockList.Add(unlock);
            }
        }

        return unlockList;
    }
}
