/*
 * Three console commands reset Steam-side data for the primary user profile, which is slot 0 of
 * UserProfilesManager: one deletes the cloud save file, one clears a single achievement and one
 * resets all stats. Each command checks that profile in the same order, first that it exists and
 * then that it is a SteamUserProfile. Only the cloud-save command also requires a valid SteamID.
 * The two achievement commands call AchievementManager.Load after the Steam call, so that Load
 * reads state that already carries the change.
 */
using LunarPlugin;
using Steamworks;

[CCommand("delete_cloud_save", Description = "Delete the cloud save of the current steam user.")]
public class Cmd_DeleteCloudSave : CPlayModeCommand {
    public void Execute() {
        if (Singleton<UserProfilesManager>.Instance.GetProfile(0) == null) {
            PrintError("No primary user profile exists");
            return;
        }

        if (!(Singleton<UserProfilesManager>.Instance.GetProfile(0) is SteamUserProfile)) {
            PrintError("Primary profile is not a steam user profile");
            return;
        }

        SteamUserProfile currentProfile = Singleton<UserProfilesManager>.Instance.GetProfile(0) as SteamUserProfile;
        // Once the checks above pass, the cast is known to succeed and currentProfile is non-null,
        // so this check only rejects a profile that is not signed in.
        if ( !currentProfile.SteamID.IsValid() ) {
            PrintError("Primary profile is not currently signed into Steam");
            return;
        }

        // The deletion result is not checked, so the message below prints whether or not the file
        // existed.
        SteamRemoteStorage.FileDelete("UserData");

        Print("Cloud save file \"UserData\" deleted for user " + currentProfile.DisplayName);
    }
}

[CCommand("clear_achievement", Description = "Clears the progress on the given achievement in steam.")]
public class Cmd_ClearAchievement : CPlayModeCommand {
    public void Execute(string id) {
        if (Singleton<UserProfilesManager>.Instance.GetProfile(0) == null) {
            PrintError("No primary user profile exists");
            return;
        }

        if (!(Singleton<UserProfilesManager>.Instance.GetProfile(0) is SteamUserProfile)) {
            PrintError("Primary profile is not a steam user profile");
            return;
        }

        AchievementManager man = AchievementManager.GetInstance(Singleton<UserProfilesManager>.Instance.GetProfile(0));

        // The console id is mapped through the manager to the platform's achievement id before
        // Steam receives it.
        SteamUserStats.ClearAchievement(man.GetAchievement(id).platformId);
        man.Load();

        Print("Clearing achievement");
    }
}

[CCommand("clear_all_stats", Description = "Clears the stats and achievements for this steam user.")]
public class Cmd_ClearAllStats : CPlayModeCommand {
    public void Execute(bool clearAchievements) {
        if (Singleton<UserProfilesManager>.Instance.GetProfile(0) == null) {
            PrintError("No primary user profile exists");
            return;
        }

        if (!(Singleton<UserProfilesManager>.Instance.GetProfile(0) is SteamUserProfile)) {
            PrintError("Primary profile is not a steam user profile");
            return;
        }

        // Passing true also wipes achievements, and false resets stats only.
        SteamUserStats.ResetAllStats(clearAchievements);
        AchievementManager man = AchievementManager.GetInstance(Singleton<UserProfilesManager>.Instance.GetProfile(0));

        man.Load();

        if ( clearAchievements ) {
            Print("Clearing all stats and achievements");
        } else {
            Print("Clearing all stats");
        }
    }
}
