/*
 * Holds one dialog as serialized data for the dialog renderers. Each line carries a default text
 * entry and, for lines spoken by the player, one entry per character. GetTargetLine chooses
 * between these, and GetTotalAutoSkipDuration sums over its choices.
 */
using System.Collections.Generic;

public class DialogDefinition : UnityEngine.MonoBehaviour
{
    #region Enums
    public enum Style
    {
        Normal,
        Tasteful,
    }

    public enum AudioDuckType
    {
        Default,
        MusicOnly,
        SFXOnly,
        None,
    }

    public enum Rank
    {
        Narration,
        Normal,
        Low,
    }
    #endregion

    #region Classes
    [System.Serializable]
    public class DialogTargetLine
    {
        public PlayerCharacter targetCharacter = PlayerCharacter.LastNormalCharacter;
        public string text;
        public string voiceOverName;
        public string profileImage;
        public bool flipProfileImage;
        public float voiceOverVolume = 1.0f;
        public float minSkipDelay;
        public float autoSkipDelay;
        public DialogDefinition.AudioDuckType duckType;
    }

    [System.Serializable]
    public class DialogLine
    {
        public bool isPlayer;
        public bool blankLine;
        public DialogTargetLine[] targetLines;
        public DialogTargetLine defaultLine;
        public DialogTargetLine wulverLine;
        public bool canSkip;
        public bool onLeft = true;
        public string defaultCharacter = string.Empty;
        public string eventName = string.Empty;
        public string postEventName = string.Empty;

        /// <summary>
        /// Non-player lines always use defaultLine, while player lines index targetLines by the
        /// character's enum value, so the array needs an entry at that value.
        /// </summary>
        public DialogTargetLine GetTargetLine(PlayerCharacter playerCharacter)
        {
            if (!isPlayer)
                return defaultLine;

            return targetLines[(int)playerCharacter];
        }
    }
    #endregion

    public string id;
    public string boundToLevel;
    public Rank rank = Rank.Normal;
    public Style style;
    public bool centered;
    public List<DialogLine> lines = new List<DialogLine>();

    /// <summary>
    /// Adds each line's autoSkipDelay for the given character, so three lines at the default 4 s
    /// give 12 s.
    /// </summary>
    public float GetTotalAutoSkipDuration(PlayerCharacter playerCharacter)
    {
        float autoSkipDuration = 0.0f;

        for (int i = 0; i < lines.Count; i++)
            autoSkipDuration += lines[i].GetTargetLine(playerCharacter).autoSkipDelay;

        return autoSkipDuration;
    }

    /// <summary>
    /// Defaults for a new entry: 0.5 s before skipping is allowed, auto-skip after 4 s, and full
    /// voice volume.
    /// </summary>
    public static DialogTargetLine CreateTargetLine()
    {
        return new DialogTargetLine
        {
            targetCharacter = PlayerCharacter.LastNormalCharacter,
            text = string.Empty,
            voiceOverName = string.Empty,
            voiceOverVolume = 1.0f,
            minSkipDelay = 0.5f,
            autoSkipDelay = 4.0f,
        };
    }
}
