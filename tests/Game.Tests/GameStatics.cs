using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

// Test support: the game keeps some state in statics for the whole process (one run of the game);
// a test that creates such state puts it back, so the next test starts as a new run would.
static class GameStatics
{
	const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

	static void Set(Type type, string field, object value)
	{
		type.GetField(field, Static).SetValue(null, value);
	}

	// The managers of every profile, the achievement data, and the handlers on the static events
	// (each Steam manager subscribes to OnSync; a menu destroyed without OnDestroy stays on OnComplete).
	public static void ClearAchievementManagers()
	{
		((IDictionary)typeof(AchievementManager).GetField("instances", Static).GetValue(null)).Clear();
		((IList)typeof(AchievementManager).GetField("achievementTemplates", Static).GetValue(null)).Clear();
		Set(typeof(AchievementManager), "OnSync", null);
		Set(typeof(AchievementManager), "OnComplete", null);
	}

	// The phrases and the language as before the first load.
	public static void ResetLanguage()
	{
		Set(typeof(LanguageUtils), "phrases", null);
		Set(typeof(LanguageUtils), "loaded", false);
		Set(typeof(LanguageUtils), "currentLanguage", SystemLanguage.English);
		Set(typeof(LanguageUtils), "selectedLanguage", SystemLanguage.Unknown);
		Set(typeof(LanguageUtils), "fontOverride", null);
	}

	// The blackboard lists the heroes and enemies it was told of; those destroyed without OnDestroy
	// stay on it, and spawners then read their transforms.
	public static void ClearAIBlackboard()
	{
		Set(typeof(AIBlackboard), "inst", null);
	}

	// Unpaused, unlocked, every time scale at 1, as at the start of a run.
	public static void ResetTime()
	{
		Set(typeof(TimeUtils), "paused", false);
		Set(typeof(TimeUtils), "timeLocked", false);
		Set(typeof(TimeUtils), "lockedObject", null);
		float[] scales = (float[])typeof(TimeUtils).GetField("timeScales", Static).GetValue(null);
		for (int i = 0; i < scales.Length; i++)
			scales[i] = 1f;
	}

	// The unlock and note managers with their listeners (menus and a level's controller listen
	// until their OnDestroy).
	public static void ClearUnlocks()
	{
		Set(typeof(UnlockManager), "inst", null);
		Set(typeof(NoteManager), "inst", null);
	}
}
