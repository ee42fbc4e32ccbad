/*
 * Data asset for one speaker: a category and trigger entries, each pairing a trigger type and
 * optional tags with candidate lines and optional chance and cooldown overrides.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UtteranceTriggerData
{
    public UtteranceTrigger triggerType = UtteranceTrigger.Boast;
	public string[] tags;
    public float chanceToPlay = 1f;
    public bool overrideChanceToPlay = false;
    public bool overrideCooldown = false;
    public float cooldown = 0f;
    public float delay = 0f;
    [Tooltip("List of random lines that can be chosen to play as this utterance")]
    public UtteranceLine[] lines;

    /// <summary>
    /// Not saved; set by UtteranceController each time the entry fires.
    /// </summary>
    [System.NonSerialized]
    public UtteranceCategory parentCategory;

	/// <summary>
	/// Exact string match; null tags match nothing.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (tags == null)
			return false;
		for (int i = 0; i < tags.Length; ++i)
		{
			if (tags[i] == tag)
				return true;
		}
		return false;
	}
}


[CreateAssetMenu(fileName = "UtteranceSource", menuName = "Utterance/Source", order = 1)]
public class UtteranceSource : ScriptableObject
{
	public UtteranceCategory category;
	public string sourceName = string.Empty;
    public UtteranceTriggerData[] triggers;
}
