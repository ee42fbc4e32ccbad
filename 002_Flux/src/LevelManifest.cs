using System.Collections.Generic;
using UnityEngine;

public class LevelManifest : SingletonAssetBundle<LevelManifest> {
  [System.Serializable]
  public class LevelInfo {
    public string levelName;          // Name of level
    public string sceneName;          // Unity filename for this level
    // Videos
    public string[] introVideos;      // Intro cinematic videos
    public string[] outroVideos;      // Outro cinematic videos (leave empty for no outro)
    // Loading
    public string loadingImage;       // Loading image for this level.
    public string description;        // Description of this level.
    // Time
    public int parTime;                  // Target time in seconds
    public int levelBonusScore;          // Level completion bonus
    public int maxTimeBonusScore;        // Additional level bonus score for beating par time
    public string loadingAssetPack;          // Asset pack to also load for loading screen, separate asset pack because it can be referenced by previous level as well as this level

    // Cutscenes
    public bool autoPlayOutro = true;     // Disable auto play of level outro

    // Leaderboard
    // Score needed to get rank 2
    public int rank2Threshold = 50000;
    // Score needed to get rank 3
    public int rank3Threshold = 75000;

    // Unlock
    public string unlockId = string.Empty;

    // Remove this level from main online leaderboard
    public bool hasLeaderboard = true;

    // Main level progression
    public bool isMainLevel = true;
    public string linkedNextLevelName = string.Empty;

    public bool HasIntro
    {
      get
      {
        // The video arrays must be non-null, as serialized fields normally are.
        return introVideos.Length > 0;
      }
    }

    public bool ContainsIntro(string name)
    {
      for (int i = 0; i < introVideos.Length; i++)
      {
        if (introVideos[i] == name)
          return true;
      }
      return false;
    }

    public bool HasOutro
    {
      get
      {
        return outroVideos.Length > 0;
      }
    }

    public bool ContainsOutro(string name)
    {
      for (int i = 0; i < outroVideos.Length; i++)
      {
        if (outroVideos[i] == name)
          return true;
      }
      return false;
    }

    public bool IsLocked
    {
      get
      {
        // An empty unlockId means always unlocked, without asking UnlockManager.
        return !string.IsNullOrEmpty(unlockId) && UnlockManager.Instance.IsLocked(unlockId);
      }
    }
  }

  [System.Serializable]
  public class ArenaInfo
  {
    public string arenaName;          // Name of level
    public string sceneName;          // Unity filename for this level
    // Videos
    public string[] introVideos;      // Intro cinematic videos
    public string[] outroVideos;      // Outro cinematic videos (leave empty for no outro)
    // Loading
    public string loadingImage;       // Loading image for this level.

    // Unlock
    public string unlockId = string.Empty;

    public bool HasIntro
    {
      get
      {
        return introVideos.Length > 0;
      }
    }

    public bool HasOutro
    {
      get
      {
        return outroVideos.Length > 0;
      }
    }

    public bool IsLocked
    {
      get
      {
        return !string.IsNullOrEmpty(unlockId) && UnlockManager.Instance.IsLocked(unlockId);
      }
    }
  }

  [SerializeField] List<LevelInfo> levelList;
  [SerializeField] List<ArenaInfo> arenaList;

  // Default loading screens. Used if loading image not defined in level specific data
  public string defaultLoadingScreenName = string.Empty;

  // Default asset pack files
  public string mainMenuAssetPackName = string.Empty;
  public string characterSelectAssetPackName = string.Empty;
  public string mapScreenAssetPackName = string.Empty;

  public List<LevelInfo> LevelList
  {
    get
    {
      return levelList;
    }
  }

  public List<ArenaInfo> ArenaList
  {
    get
    {
      return arenaList;
    }
  }

  public LevelInfo GetFirstMainLevel()
  {
    for (int i = 0; i < levelList.Count; i++)
    {
      if (levelList[i].isMainLevel)
        return levelList[i];
    }
    return null;
  }

  /// <summary>
  /// Index counts along the linkedNextLevelName chain, not positions in levelList.
  /// </summary>
  public LevelInfo GetMainLevel(int index)
  {
    LevelInfo currLevel = GetFirstMainLevel();
    if (currLevel == null)
      return null;

    if (index == 0)
      return currLevel;

    // Walks the linked chain from the first main level; index 1 also returns the first level
    // because the loop starts at 1, and a broken chain yields null.
    for (int i = 1; i < index && currLevel != null; currLevel = GetNextLevel(currLevel), i++) ;
    return currLevel;
  }

  public LevelInfo GetLevelFromScene(string sceneName)
  {
    if (string.IsNullOrEmpty(sceneName))
      return null;

    for (int i = 0; i < levelList.Count; i++)
    {
      if (levelList[i].sceneName == sceneName)
        return levelList[i];
    }
    return null;
  }

  public ArenaInfo GetArenaFromScene(string sceneName)
  {
    if (string.IsNullOrEmpty(sceneName))
      return null;

    for (int i = 0; i < arenaList.Count; i++)
    {
      if (arenaList[i].sceneName == sceneName)
        return arenaList[i];
    }
    return null;
  }

  /// <summary>
  /// Numbers are 1-based list positions, matched by reference; -1 when absent.
  /// </summary>
  public int GetArenaNumber(ArenaInfo info)
  {
    for (int i = 0; i < arenaList.Count; i++)
    {
      if (arenaList[i] == info)
        return i + 1;
    }
    return -1;
  }

  /// <summary>
  /// Only main levels follow links; the first level whose levelName matches is returned, so
  /// duplicate names resolve to the earlier entry.
  /// </summary>
  public LevelInfo GetNextLevel(LevelInfo info)
  {
    if (info.isMainLevel && !string.IsNullOrEmpty(info.linkedNextLevelName))
    {
      for (int i = 0; i < levelList.Count; i++)
      {
        if (levelList[i].levelName == info.linkedNextLevelName)
          return levelList[i];
      }
    }
    return null;
  }

  public LevelInfo GetLevelFromIndex(int index)
  {
    if (index >= 0 && index < levelList.Count)
      return levelList[index];
    return null;
  }

  public LevelInfo GetLevelFromName(string name)
  {
    for (int i = 0; i < levelList.Count; i++)
    {
      if (levelList[i].levelName == name)
        return levelList[i];
    }
    return null;
  }

  /// <summary>
  /// Steps count links forward from startLevel; count 0 returns startLevel and running off the
  /// chain returns null.
  /// </summary>
  public LevelInfo GetLevelFromNumber( LevelInfo startLevel, int count )
  {
    LevelInfo result = startLevel;
    for (int i = 0; i < count; ++i)
    {
      if (result == null)
        break;
      result = GetNextLevel(result);
    }
    return result;
  }

  /// <summary>
  /// A main level with no linked name ends the chain; non-main levels are never last.
  /// </summary>
  public bool IsLastLevel(LevelInfo info)
  {
    return info.isMainLevel && string.IsNullOrEmpty(info.linkedNextLevelName);
  }

  public int GetLevelIndex(LevelInfo info)
  {
    return levelList.IndexOf(info);
  }

  /// <summary>
  /// Returns 0 for the first main level, its step count along the chain otherwise, and -1 when the
  /// level is not reachable from the first main level.
  /// </summary>
  public int GetLevelNumber(LevelInfo info)
  {
    int result = 0;
    LevelInfo currLevel = GetFirstMainLevel();
    if (currLevel == null)
      return -1;

    if (info == currLevel)
      return 0;

    // A chain that links back on itself makes this loop endlessly unless info is reached first.
    while (currLevel != null)
    {
      currLevel = GetNextLevel(currLevel);
      result++;
      if (currLevel == info)
        return result;
    }
    return -1;
  }

  /// <summary>
  /// Counts info itself plus each following link, so an unlinked level gives 1; only a direct
  /// self-link is caught, longer cycles never end.
  /// </summary>
  public int GetLinkedLevelCount(LevelInfo info)
  {
    int result = 1;
    LevelInfo currLevel = info;
    while (currLevel != null)
    {
      LevelInfo nextLevel = GetNextLevel(currLevel);
      if (nextLevel == null || nextLevel == currLevel)
        break;
      result++;
      currLevel = nextLevel;
    }
    return result;
  }
}
