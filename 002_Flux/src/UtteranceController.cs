/*
 * Decides whether a named speaker says a line for a game event, and which line. Sources are
 * registered once by name through LoadDefinition. TriggerUtterance finds the matching trigger
 * entry and applies a per-category cooldown and a random chance unless forced. It then picks a
 * line, avoiding an immediate repeat, records the time and hands the trigger data and line to the
 * callback. No audio is played here. ClearUtterances resets cooldowns, repeat tracking and warning
 * flags but keeps the loaded sources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UtteranceController
{

	public class Source
	{
		public UtteranceSource sourceData;
		public UtteranceLine lastPlayed;
		/// <summary>
		/// Indexed by the trigger's integer value, so only trigger values 0 to 7 fit; each trigger
		/// type warns once until cleared.
		/// </summary>
		private bool[] warningPrinted = new bool[8];

		public UtteranceCategory Category
		{
			get { return sourceData.category; }
		}

		/// <summary>
		/// An entry matches when its type equals trigger and either the tag is empty and the entry
		/// has no tags, or the entry lists the tag. GetTrigger returns the first match, while the
		/// override lookups take the first match whose override flag is set, which can be a later
		/// entry.
		/// </summary>
		public bool HasTrigger(UtteranceTrigger trigger, string tag = "")
		{
			for (int i = 0; i < sourceData.triggers.Length; ++i)
			{
				if (sourceData.triggers[i].triggerType == trigger)
				{
					if (string.IsNullOrEmpty(tag) && sourceData.triggers[i].tags.Length == 0 || (sourceData.triggers[i].HasTag(tag)))
						return true;
				}
			}
			return false;
		}
		public UtteranceTriggerData GetTrigger(UtteranceTrigger trigger, string tag = "")
		{
			for (int i = 0; i < sourceData.triggers.Length; ++i)
			{
				if (sourceData.triggers[i].triggerType == trigger)
				{
					if (string.IsNullOrEmpty(tag) && sourceData.triggers[i].tags.Length == 0 || (sourceData.triggers[i].HasTag(tag)))
						return sourceData.triggers[i];
				}
			}
			return null;

		}

		public bool GetOverrideCooldown(UtteranceTrigger trigger, string tag, out float cooldown)
		{
			cooldown = 0f;
			for (int i = 0; i < sourceData.triggers.Length; ++i)
			{
				if (sourceData.triggers[i].triggerType == trigger)
				{
					if (string.IsNullOrEmpty(tag) && sourceData.triggers[i].tags.Length == 0 || (sourceData.triggers[i].HasTag(tag)))
					{
						if (sourceData.triggers[i].overrideCooldown)
						{
							cooldown = sourceData.triggers[i].cooldown;
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool GetOverrideChanceToPlay(UtteranceTrigger trigger, string tag, out float chance)
		{
			chance = 0f;
			for (int i = 0; i < sourceData.triggers.Length; ++i)
			{
				if (sourceData.triggers[i].triggerType == trigger)
				{
					if (string.IsNullOrEmpty(tag) && sourceData.triggers[i].tags.Length == 0 || (sourceData.triggers[i].HasTag(tag)))
					{
						if (sourceData.triggers[i].overrideChanceToPlay)
						{
							chance = sourceData.triggers[i].chanceToPlay;
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool HasWarningPrinted(UtteranceTrigger trigger)
		{
			return warningPrinted[(int)trigger];
		}

		public void SetWarningPrinted(UtteranceTrigger trigger)
		{
			warningPrinted[(int)trigger] = true;
		}

		public void ClearWarningPrinted()
		{
			for (int i = 0; i < warningPrinted.Length; ++i)
				warningPrinted[i] = false;
		}

	}

    public const float BaseChanceToPlay = 0.1f;
    public const float BaseCategoryCooldown = 12f;
    
    private static UtteranceController inst = null;
    /// <summary>
    /// Realtime stamp each category's cooldown is measured from, shared by every source in that
    /// category.
    /// </summary>
    private Dictionary<UtteranceCategory, float> lastTimes = new Dictionary<UtteranceCategory, float>();
	private Dictionary<string, Source> sources = new Dictionary<string, Source>();

    public static UtteranceController Instance
    {
        get
        {
			if (inst == null)
				inst = new UtteranceController();
			return inst;
        }
    }

    public bool TriggerUtterance(PlayerCharacter characterType, UtteranceTrigger trigger, string tag = "", bool forcePlay = false, Action<UtteranceTriggerData, UtteranceLine> callback = null)
    {
		string source = characterType.ToString();
		return TriggerUtterance(source, trigger, tag, forcePlay, callback);
    }

	/// <summary>
	/// Returns true only when a line was chosen and given to the callback; an unknown source or
	/// disabled utterances return false without a warning.
	/// </summary>
	public bool TriggerUtterance(string source, UtteranceTrigger trigger, string tag = "", bool forcePlay = false, Action<UtteranceTriggerData, UtteranceLine> callback = null)
	{
		if (GlobalVariables.utterancesEnabled)
		{
			Source s = null;
			if (sources.TryGetValue(source, out s))
			{
				if (s.sourceData == null)
					return false;
				UtteranceTriggerData trig = s.GetTrigger(trigger, tag);
				if (trig == null)
				{
					if (!s.HasWarningPrinted(trigger))
					{
						Debug.LogWarning("Source \"" + source + "\" does not contain a definition for utterance type " + trigger + " with tag: " + tag);
						s.SetWarningPrinted(trigger);
					}
					
					return false;
				}

				if (!forcePlay)
				{
					float lastTime;
					if (!lastTimes.TryGetValue(s.Category, out lastTime))
						lastTime = 0f;
					float cooldown = BaseCategoryCooldown;
					float overrideCooldown;
					if (s.GetOverrideCooldown(trigger, tag, out overrideCooldown))
						cooldown = overrideCooldown;
					// Example: a line played at 100 s stores 105, so with the base 12 s cooldown
					// the next can fire from 117 s. A never-played category reads 0, which blocks
					// the first 12 s after startup.
					if (Time.realtimeSinceStartup - lastTime < cooldown)
						return false;

					float chanceToPlay = BaseChanceToPlay;
					float overrideChance;
					if (s.GetOverrideChanceToPlay(trigger, tag, out overrideChance))
						chanceToPlay = overrideChance;

					// Random.value lies in 0..1, so the base 0.1 passes about one call in ten and
					// a chance of 1 always passes.
					if (UnityEngine.Random.value > chanceToPlay)
						return false;
				}

				// An empty lines array yields null and ends in the warning below.
				UtteranceLine line = trig.lines.Length > 0 ? trig.lines[UnityEngine.Random.Range(0, trig.lines.Length)] : null;

				// Avoid playing the same utterance twice in a row
				if (s.lastPlayed == line && trig.lines.Length > 1)
				{
					// Up to five rerolls; with two lines a repeat survives all of them about one
					// time in 32.
					int tries = 5;
					while (tries-- > 0)
					{
						line = trig.lines[UnityEngine.Random.Range(0, trig.lines.Length)];
						if (s.lastPlayed != line)
							break;
					}
				}

				if (line != null)
				{
					// Stored five seconds ahead, so the cooldown counts from five seconds after
					// this line; forced plays also reset it.
					lastTimes[s.Category] = Time.realtimeSinceStartup + 5f;
					s.lastPlayed = line;
					// Written onto the shared trigger data so the callback can read the speaker's
					// category from it.
					trig.parentCategory = s.Category;

					if (callback != null)
						callback(trig, line);

					return true;
				}
				else
				{
					Debug.LogWarning("No utterances found for trigger " + trigger + " on \"" + source + "\"");
				}
			}
		}
		return false;
	}

    public void ClearUtterances()
    {
        lastTimes.Clear();
		foreach (KeyValuePair<string, Source> pair in sources)
		{
			pair.Value.lastPlayed = null;
			pair.Value.ClearWarningPrinted();
		}
	}

	/// <summary>
	/// An already registered name is kept, so the first load wins; a failed load stores nothing and
	/// later triggers for that name return false.
	/// </summary>
	public void LoadDefinition(string sourceName)
	{
		if (sources.ContainsKey(sourceName))
			return;

		UtteranceSource source = Resources.Load<UtteranceSource>("Utterances/" + sourceName);
		if (source != null)
		{
			Source s = new Source();
			s.lastPlayed = null;
			s.ClearWarningPrinted();
			s.sourceData = source;
			sources[sourceName] = s;
		}
		else
		{
			Debug.LogError("Failed to load source " + sourceName);
		}
	}
	/// <summary>
	/// A null resource is stored as given, and TriggerUtterance then returns false for it.
	/// </summary>
	public void LoadDefinition(string sourceName, UtteranceSource resource)
	{
		if (sources.ContainsKey(sourceName))
			return;
		Source s = new Source();
		s.lastPlayed = null;
		s.ClearWarningPrinted();
		s.sourceData = resource;
		sources[sourceName] = s;
	}
}
