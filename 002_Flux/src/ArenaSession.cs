/*
 * Arena-mode session: Init applies the GameSession defaults and then switches the mode to Arena,
 * and CreateFromEditorPrefs returns a session that is already initialized without a profile.
 */
using System;
using UnityEngine;

public class ArenaSession : GameSession
{
    public int wave;
    public int startingWave;

    public string arenaLevel = String.Empty;

    public static readonly string PrefWave = PrefsKey + "wave";

    public override void Init(UserProfile p)
    {
        base.Init(p);

        gameMode = GameMode.Arena;
    }

    public static ArenaSession Create()
    {
        return new ArenaSession();
    }

    public static ArenaSession CreateFromEditorPrefs()
    {
        ArenaSession o = LoadFromEditor<ArenaSession>();

        return o;
    }
}
