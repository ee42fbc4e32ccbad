/*
 * Holds game-wide constants: scene names, character prefab paths, combat and spawn tuning, engine
 * limits, arena settings, achievement identifiers and stat preference keys. The only logic is
 * GetCharacterPrefab, which maps a PlayerCharacter to one of the player prefab paths declared
 * here. GameSession reads ArenaLives to seed its lives list.
 */
using UnityEngine;

public class GlobalConstants {
    /// <summary>
    /// These names are static readonly rather than const, so they are read at run time. Changing
    /// one does not require rebuilding assemblies that reference it, unlike the const values
    /// further down.
    /// </summary>
    public static readonly string MenuScene = "MainMenuUGUI";
    public static readonly string CharacterSelectScene = "CharacterSelect";
	public static readonly string WulverCharacterSelectScene = "WulverCharacterSelect";
	public static readonly string MapScene = "MapScreen";
    public static readonly string VideoScene = "VideoPlayerScreen";

    /// <summary>
	/// Describes a value appropriate to the random offset interval of time in which to play enemy idle utterances
	/// </summary>
    public const float IdleUtteranceCooldownMin = 8.0f;

	/// <summary>
	/// Describes a value appropriate to the random offset interval of time in which to play enemy idle utterances
	/// </summary>
    public const float IdleUtteranceCooldownMax = 20.0f;

    /// <summary>
    /// A const string, so its value is copied into every place that uses it when that code is
    /// built; changing it takes effect only after those assemblies are rebuilt.
    /// </summary>
    public const string TriggerPropertyPrefix = "__TRIGGER_PROPERTY_";

    /// <summary>
    /// The stinger name is an exact string and is matched character for character by whatever looks
    /// it up. The 0.3 delay beside it is a separate value and is not derived from the name.
    /// </summary>
    public const string DefaultRageStinger = "Rage Stinger 1";
    public const float RageStingerDelay = 0.3f;

    /// <summary>
    /// Maps each of the six playable identities, three base and three Wulver, to its prefab path.
    /// Any other value, such as None or LastCharacter, falls to default and returns string.Empty,
    /// so a caller has to check for an empty result before using it.
    /// </summary>
    public static string GetCharacterPrefab(PlayerCharacter c)
    {
        switch (c)
        {
            case PlayerCharacter.Brennus: return BrennusPrefab;
            case PlayerCharacter.Caradoc: return CaradocPrefab;
            case PlayerCharacter.Guinevere: return GuineverePrefab;
            case PlayerCharacter.WulverBrennus: return BrennusWulverPrefab;
            case PlayerCharacter.WulverCaradoc: return CaradocWulverPrefab;
            case PlayerCharacter.WulverGuinevere: return GuinevereWulverPrefab;
            default: return string.Empty;
        }
    }

    #region Save File Constants
    /// <summary>
    /// Each base path has a Wulver twin below built on the same pattern. Only these six player
    /// paths are reachable through GetCharacterPrefab.
    /// </summary>
    public const string CaradocPrefab = "Characters/PlayerCharacter-Caradoc";
    public const string BrennusPrefab = "Characters/PlayerCharacter-Brennus";
    public const string GuineverePrefab = "Characters/PlayerCharacter-Guinevere";

    public const string CaradocWulverPrefab = "Characters/PlayerCharacter-WulverCaradoc";
    public const string BrennusWulverPrefab = "Characters/PlayerCharacter-WulverBrennus";
    public const string GuinevereWulverPrefab = "Characters/PlayerCharacter-WulverGuinevere";

    /// <summary>
    /// The ally paths use the same character names under a different prefix and are never returned
    /// by GetCharacterPrefab.
    /// </summary>
    public const string CaradocAllyPrefab = "Characters/FriendlyCharacter-Caradoc";
    public const string BrennusAllyPrefab = "Characters/FriendlyCharacter-Brennus";
    public const string GuinevereAllyPrefab = "Characters/FriendlyCharacter-Guinevere";

    /// <summary>
    /// 21 keys spaced evenly by 0.05, running from 0.0 to 1.0.
    /// </summary>
    public static readonly float[] PseudoRandomKeys = new float[] {
		0.0f,  0.05f, 0.1f,  0.15f, 0.2f,  0.25f, 0.3f,  0.35f, 0.4f,  0.45f, 0.5f,
		0.55f, 0.6f,  0.65f, 0.7f,  0.75f, 0.8f,  0.85f, 0.9f,  0.95f, 1.0f
	};

    /// <summary>
    /// Also 21 entries, so each value lines up by index with a key. The values rise steadily from
    /// 0.0 at the first index to 1.0 at the last, matching the key range at both ends.
    /// </summary>
    public static readonly float[] PseudoRandomValues = new float[] {
		0.0f,
		0.0038f,
		0.01475f,
		0.03222f,
		0.0557f,
		0.08474f,
		0.11895f,
		0.157983f,
		0.201547f,
		0.249307f,
		0.302103f,
		0.360398f,
		0.42265f,
		0.481125f,
		0.571429f,
		0.666667f,
		0.75f,
		0.82353f,
		0.88889f,
		0.94737f,
		1.0f
	};
    #endregion

    #region Gameplay Config
    /// <summary>
    /// Being const, every value in this region is built into the code that reads it, so a tuning
    /// change needs a rebuild of every assembly using it.
    /// </summary>
    public const float PerfectBlockTime = 0.3f;
    public const float PerfectBlockCounterTime = 0.75f;
    public const float BlockKnockback = 10.0f;
    public const float DismembermentForceFactor = 4.0f;
    public const float ScoreForceFactor = 6.0f;
    public const float DeadDespawnTime = 2.0f;
    public const float GoreDespawnTime = 10.0f;
    public const float FallGravity = -500.0f;
    public const float BlockedAttackPauseTime = 0.08f;
    public const float BrokenAttackPauseTime = 0.15f;
    public const float ReplayTime = 30.0f;
    public const float ReplayInterval = 0.1f;
    public const float KillSlowdownChance = 0.25f;
    /// <summary>
    /// The threshold, minimum and maximum are three separate values; the minimum 0.1 sits below the
    /// maximum 0.5, and the threshold happens to equal 0.25.
    /// </summary>
    public const float HealthPickupSpawnChanceThreshold = 0.25f;
    public const float HealthPickupSpawnChanceMin = 0.1f;
    public const float HealthPickupSpawnChanceMax = 0.5f;

    public const float SmallPickupHealth = 25.0f;
    public const float SmallPickupRage = 10.0f;

    /// <summary>
    /// Three independent spawn chances, each between 0 and 1, and they are not required to add up
    /// to anything.
    /// </summary>
    public const float RagePouchSpawnChance = 0.1f;
    public const float SmallHealthSpawnChance = 0.05f;
    public const float ScoreSpawnChance = 0.25f;

    public const float FatigueDuration = 6f;
    /// <summary>
    /// Chance runs from 0.0 to 0.2 and the paired health range from 0.0 to 0.55; each pair is
    /// ordered minimum first.
    /// </summary>
    public const float FatigueMinChance = 0.0f;
    public const float FatigueMaxChance = 0.2f;
    public const float FatigueMinHealthRange = 0.0f;
    public const float FatigueMaxHealthRange = 0.55f;

    public const float CharacterOverlapZLimit = 0.025f;
    public const float RageColorEffectSpeed = 10.0f;
    public const float RageDistortionSpeed = 20.0f;
    public const float RageDistortionStrength = -1.5f;
    public const float FallingGravityFactor = 1.6f;
    public const float DeathFloor = -250.0f;
    /// <summary>
    /// (2f / 30f) is folded to a constant of about 0.0667; the two frames in its comment hold at 30
    /// frames per second.
    /// </summary>
    public const float ThrowTimeHitLimit = (2f / 30f);  // 2 frames
    public const float KnockdownWeakCooldown = 0.75f;
    public const float MultiplayerDamageFactor = 1.25f;
    public const float PlayerStandUpGraceTime = 0.25f;
    public const float EasyHealthFactor = 2.0f;
    #endregion

    #region Engine Config
    public const float MaxPlayerSkeletonUpdateRate = -1;
    public const float MaxPlayerMultiSkeletonUpdateRate = -1;

    public const float MaxNonPlayerSkeletonUpdateRate = -1;

    /// <summary>
    /// const bool flags, so a branch on one of them has its other side fixed when the reading code
    /// is built.
    /// </summary>
    public const bool AllowThreadedSkeletonLoading = true;
    public const bool AllowThreadedSkeletonUpdates = true;

    public const bool UseLocalizedFiles = true;

    public const bool AllowDeveloperTools = true;

    /// <summary>
    /// Integer limits alongside the float ones above. Only MaxWolves holds a positive count here.
    /// </summary>
    public const int MaxWolves = 3;
    public const int MaxSpawnedInWave = -1;
    public const int MaxAnimationUpdatesPerFrame = -1;
#endregion

#region Arena Config
    public const int BaseScorePerEnemy = 100;
    /// <summary>
    /// Seeds both entries of GameSession.lives. CampaignSession's StartLevel and OnContinueUsed use
    /// a literal 3 instead, so changing this value alone leaves campaign lives unchanged.
    /// </summary>
    public const int ArenaLives = 3;
#endregion

#region Steam Config
    public const uint steamId = 0;
    #region Steam Achievements
    /// <summary>
    /// Achievement identifiers are plain strings; those in a family share a prefix and differ by a
    /// numeric suffix, as in boss_1 to boss_8.
    /// </summary>
    public const string AchievementBoss1 = "boss_1";
    public const string AchievementBoss2 = "boss_2";
    public const string AchievementBoss3 = "boss_3";
    public const string AchievementBoss5 = "boss_5";
    public const string AchievementBoss6 = "boss_6";
    public const string AchievementBoss7 = "boss_7";
    public const string AchievementBoss8 = "boss_8";

    /// <summary>
    /// Tiers of one achievement family are numbered from 1 upward under a shared prefix.
    /// </summary>
    public const string AchievementKillEnemies1 = "kill_enemies_1";
    public const string AchievementKillEnemies2 = "kill_enemies_2";
    public const string AchievementKillEnemies3 = "kill_enemies_3";
    public const string AchievementKillEnemies4 = "kill_enemies_4";
    public const string AchievementKillEnemies5 = "kill_enemies_5";

    public const string AchievementArena1 = "arena_1";
    public const string AchievementArena2 = "arena_2";
    public const string AchievementArena3 = "arena_3";

    public const string AchievementHitStreak1 = "hit_streak_1";
    public const string AchievementHitStreak2 = "hit_streak_2";
    public const string AchievementHitStreak3 = "hit_streak_3";

    public const string AchievementKnifeHit = "knife_hit";
    public const string AchievementDismemberHit = "dismember_hit";
    public const string AchievementGroundSmash = "ground_smash";
    public const string AchievementRageKill = "rage_kill";
    public const string AchievementBurn = "burn";
    public const string AchievementBomb = "bomb";

    /// <summary>
    /// Single achievements without tiers carry no numeric suffix.
    /// </summary>
    public const string AchievementCampaignMaster = "campaign_master";
    public const string AchievementHighestRank = "highest_rank";
    public const string AchievementFastestTime = "fastest_time";

    public const string AchievementEldest = "eldest";
    public const string AchievementLittleBrother = "little_brother";
    public const string AchievementLittleSister = "little_sister";

    public const string AchievementExplorer1 = "explorer_1";
    public const string AchievementExplorer2 = "explorer_2";

    public const string AchievementGoldenAxe = "golden_axe";

    public const string AchievementGluttony = "gluttony";

    public const string AchievementExecutioner1 = "executioner_1";
    public const string AchievementExecutioner2 = "executioner_2";

    public const string AchievementImpaler1 = "impaler_1";
    public const string AchievementImpaler2 = "impaler_2";
    public const string AchievementImpaler3 = "impaler_3";

    public const string AchievementMercy = "mercy";

    public const string AchievementArcade1 = "arcade_1";
    public const string AchievementArcade2 = "arcade_2";
    public const string AchievementArcade3 = "arcade_3";
    public const string AchievementArcade4 = "arcade_4";
    public const string AchievementArcade5 = "arcade_5";
    public const string AchievementArcade6 = "arcade_6";
    public const string AchievementArcade7 = "arcade_7";

    public const string AchievementWulver = "wulver";

    public const string AchievementAllDrones = "drones";

    public const string AchievementCounter1 = "counter_1";
    public const string AchievementCounter2 = "counter_2";
    public const string AchievementCounter3 = "counter_3";

    public const string AchievementBomberMan = "bomberman";

    public const string AchievementTreasure1 = "treasure_1";
    public const string AchievementTreasure2 = "treasure_2";

    public const string AchievementHistory1 = "history_1";
    public const string AchievementHistory2 = "history_2";
#endregion
#endregion

#region Stats Config
    /// <summary>
    /// Per-character keys follow two patterns, campaign_complete_ or played_ followed by the
    /// lowercase character name, with one key per base character.
    /// </summary>
    public const string CompleteCaradocPrefKey = "campaign_complete_caradoc";
    public const string CompleteBrennusPrefKey = "campaign_complete_brennus";
    public const string CompleteGuineverePrefKey = "campaign_complete_guinevere";

    public const string PlayedCaradocPrefKey = "played_caradoc";
    public const string PlayedBrennusPrefKey = "played_brennus";
    public const string PlayedGuineverePrefKey = "played_guinevere";

    /// <summary>
    /// A separate key from the three per-character completion keys above.
    /// </summary>
    public const string CompleteAllPrefKey = "campaign_complete_all";

#endregion

#region Won't be a punishment if it's a feature
    /// <summary>
    /// A const bool, so any code that checks it has the outcome fixed when that code is built.
    /// </summary>
    public const bool NewGamePlusEnabled = true;
#endregion
}
