/*
 * Tracks a campaign run on top of GameSession: the level index reached, per-player lives, scores
 * and continues, secrets, and a mid or boss checkpoint. Create sets the arcade and beast flags.
 * Init has to run after Create because it reads those flags to decide whether to load progress and
 * how to restore character picks from the profile. StartLevel opens a LevelSession and
 * LevelComplete closes it, advancing progress. When ShouldSave allows, both write progress,
 * characters and difficulty back to the profile. Arcade runs never write to the profile and carry
 * lives and scores from level to level.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class CampaignSession : GameSession
{
    public enum CheckpointState
    {
        Invalid,
        Mid,
        Boss
    }

    public static readonly string PrefProgress = PrefsKey + "progress";
    public static readonly string PrefArcadeMode = PrefsKey + "arcade";
    public static readonly string PrefBeastMode = PrefsKey + "beast";

    // NOTE Progress is just a level index representing the lastest level the user has gotten to
    public int progress;
    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, truncated to an int by Init.
    /// </summary>
    public int timeAtLastUpdate;

    /// <summary>
    /// These flags are not serialized, so a session restored from XML comes back with both false
    /// and behaves as a plain campaign.
    /// </summary>
    [XmlIgnore]
    public bool isArcade;
    [XmlIgnore]
    public bool isBeast;

    [XmlIgnore]
    public LevelSession levelSession { get; private set; }
    [XmlIgnore]
    public List<int> lastScores = new List<int>();
    [XmlIgnore]
    public List<int> continues = new List<int>();

    /// <summary>
    /// Indicates that we should show the progress screen next time we view the map screen - it requires that we actually progress in the campaign, not just repeat a mission
    /// </summary>
    [XmlIgnore]
    public bool shouldShowMapProgress;

    /// <summary>
    /// Secrets found within a single level
    /// </summary>
    [XmlIgnore]
    public int secretsFound;
    /// <summary>
    /// Total secrets found in all levels so far for this campaign
    /// </summary>
    [XmlIgnore]
    public int totalSecretsFound;

    /// <summary>
    /// Private, so XmlSerializer skips it and a deserialized session starts at Invalid, the enum
    /// default. The three properties below read it and the Activate and Clear methods write it.
    /// </summary>
    private CheckpointState checkpointState;

    public override bool ShouldSave()
    {
        return !isArcade;
    }

    /// <summary>
    /// Only arcade spends a continue. In other modes the count stays where Init put it, so
    /// CanContinue keeps returning true. Lives reset to a literal 3 either way, and playerNum must
    /// be 0 or 1 after Init.
    /// </summary>
    public void OnContinueUsed(int playerNum)
    {
        if(isArcade)
            continues[playerNum]--;

        lives[playerNum] = 3;
    }

    /// <summary>
    /// The continues list is empty until Init fills it, so calling this before Init throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool CanContinue(int playerNum)
    {
        return continues[playerNum] > 0;
    }

    /// <summary>
    /// True for either checkpoint kind. ClearCheckpoint, LevelComplete and a fresh session all
    /// leave it false.
    /// </summary>
    public bool CheckpointActive
    {
        get { return checkpointState == CheckpointState.Mid || checkpointState == CheckpointState.Boss; }
    }

    public bool BossCheckpointActive
    {
        get { return checkpointState == CheckpointState.Boss; }
    }

    public bool MidCheckpointActive
    {
        get { return checkpointState == CheckpointState.Mid; }
    }

    public void ActivateMidCheckpoint()
    {
        checkpointState = CheckpointState.Mid;
    }

    public void ActivateBossCheckpoint()
    {
        checkpointState = CheckpointState.Boss;
    }

    public void ClearCheckpoint()
    {
        checkpointState = CheckpointState.Invalid;
    }

    public void StartLevel(LevelManifest.LevelInfo info)
    {
        // NOTE Lives get reset to 3 at the start of a level. I'm not sure why, but that's how it originally was.
        // isArcade changes things, because I changed it so that lives would carry from level to level in this mode
        if (!isArcade)
            lives = new List<int>() { 3, 3 };
        
        // Outside arcade, scores restart each level. In arcade both lives and lastScores keep
        // their values from the previous level.
        if (!isArcade)
            lastScores = new List<int>() { 0, 0 };

        // Replaces any previous LevelSession; LevelComplete reads this one to work out the next
        // progress value.
        levelSession = new LevelSession(info);

        // Only the per-level count is zeroed. totalSecretsFound keeps accumulating and is reset
        // only by Init.
        secretsFound = 0;

        // Save some things
        if (ShouldSave() && profile != null)
        {
            // A slot is written only when it exists and holds a valid character, so an invalid
            // pick leaves the previously saved value in place.
            if (playerCharacters.Count > 0 && GlobalUtils.IsValidCharacter(playerCharacters[0]))
                profile.SetInt("CHARACTER_SELECTION_0", (int)playerCharacters[0]);
            if (playerCharacters.Count > 1 && GlobalUtils.IsValidCharacter(playerCharacters[1]))
                profile.SetInt("CHARACTER_SELECTION_1", (int)playerCharacters[1]);
            // Beast runs skip the progress write so they never overwrite normal campaign progress,
            // while difficulty below is saved in every mode.
            if (!isBeast)
                profile.SetInt("CAMPAIGN_PROGRESS", progress);
            profile.SetInt(PrefDifficulty, (int)difficulty);
            profile.Save();
        }
    }

    public void LevelComplete()
    {
        Debug.Log("Level complete");

        if (levelSession != null)
        {
            levelSession.didComplete = true;

            // Progress is stored as the index after the finished level. Finishing index 4 gives 5:
            // with progress at 3 that sets the map flag and raises progress to 5. Replaying index
            // 1 later gives 2, which neither sets the flag nor lowers progress.
            int newProgress = SingletonAssetBundle<LevelManifest>.Instance.GetLevelIndex(levelSession.LevelInfo) + 1;

            if (newProgress > progress)
                shouldShowMapProgress = true;

            progress = Mathf.Max(newProgress, progress);
        }
        else
        {
            // Without a level session there is no index to read, so progress simply moves up by
            // one and the map flag is not touched.
            Debug.LogError("Level session was null. Increasing progress by one by default");
            ++progress;
        }

        Debug.Log("Current Progress: " + progress);

        // Save some things
        if (ShouldSave() && profile != null)
        {
            if (!isBeast)
                profile.SetInt("CAMPAIGN_PROGRESS", progress);
            profile.Save();
        }

        // Finishing a level drops any checkpoint, so the next level starts without one.
        checkpointState = CheckpointState.Invalid;
    }

    public override void ClearProfile(UserProfile p)
    {
        base.ClearProfile(p);

        // NOOP
    }

    public override void Init(UserProfile p)
    {
        // The base call resets mode, difficulty, player count and both character slots before the
        // campaign values are loaded over them.
        base.Init(p);

        timeAtLastUpdate = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;

        // With no profile, as with CreateFromEditorPrefs, progress stays 0 and difficulty stays at
        // the base Medium.
        if (profile != null)
        {
            // Arcade and beast runs always start from level index 0 rather than from saved
            // campaign progress.
            progress = isArcade || isBeast  ? 0 : profile.GetInt("CAMPAIGN_PROGRESS", 0);
            difficulty = (GameOption)profile.GetInt(PrefDifficulty, (int)GameOption.Medium);


            // NOTE Refusing to allow for cross play
            if (profile.HasKey("CHARACTER_SELECTION_0"))
            {
                // After base.Init the list already has two slots, so the replace branch is the
                // usual one; Add covers a shorter list.
                if (playerCharacters.Count == 0)
                    playerCharacters.Add((PlayerCharacter)profile.GetInt("CHARACTER_SELECTION_0", (int)PlayerCharacter.None));
                else 
                    playerCharacters[0] = (PlayerCharacter)profile.GetInt("CHARACTER_SELECTION_0", (int)PlayerCharacter.None);

                // Outside beast mode a saved Wulver pick is swapped for LastCharacter. In beast
                // mode any saved pick is swapped, so the slot ends as LastCharacter.
                if (!isBeast && GlobalUtils.IsWulver(playerCharacters[0]))
                    playerCharacters[0] = PlayerCharacter.LastCharacter;
                else if(isBeast)
                    playerCharacters[0] = PlayerCharacter.LastCharacter;
            }
            // Same handling as slot 0, applied to the second player.
            if (profile.HasKey("CHARACTER_SELECTION_1"))
            {
                if (playerCharacters.Count < 2)
                    playerCharacters.Add((PlayerCharacter)profile.GetInt("CHARACTER_SELECTION_1", (int)PlayerCharacter.None));
                else
                    playerCharacters[1] = (PlayerCharacter)profile.GetInt("CHARACTER_SELECTION_1", (int)PlayerCharacter.None);

                if (!isBeast && GlobalUtils.IsWulver(playerCharacters[1]))
                    playerCharacters[1] = PlayerCharacter.LastCharacter;
                else if(isBeast)
                    playerCharacters[1] = PlayerCharacter.LastCharacter;
            }
        }

        // Fresh scores and three continues per player; these are the lists that CanContinue and
        // OnContinueUsed index into.
        lastScores = new List<int> { 0, 0 };
        continues = new List<int>() { 3, 3 };

        totalSecretsFound = 0;
    }

    /// <summary>
    /// Returns an uninitialized session; Init is not called here.
    /// </summary>
    public static CampaignSession Create(bool isArcade, bool isBeast)
    {
        return new CampaignSession()
        {
            isArcade = isArcade, isBeast = isBeast
        };
    }

    public static CampaignSession CreateFromEditorPrefs()
    {
        Debug.Log("Creating campaign session from editor prefs");

        // LoadFromEditor calls Init with no profile, so the result has both mode flags false and
        // no values taken from a profile.
        CampaignSession o = LoadFromEditor<CampaignSession>();

        return o;
    }
}
