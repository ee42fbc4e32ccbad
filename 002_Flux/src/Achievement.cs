/*
 * Keeps per-profile achievement progress on top of one shared template list that Init builds from
 * JSON. Each manager made by GetInstance copies those templates into its own dictionary keyed by
 * id. Progress changes go from SetCount or IncrementCountBy into UpdateAchievement. That method
 * writes the count to the profile under an "ACHIEVEMENT_" key and raises OnComplete once the count
 * reaches the total. Load reads the counts back from the profile, and Sync writes all of them and
 * raises OnSync. Init has to run before the first GetInstance for a profile, because the
 * constructor copies only the templates that already exist.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class Achievement {
	public string id = string.Empty;
	public string platformId = string.Empty;
	public string title = string.Empty;
	public string description = string.Empty;
	public string iconResource = string.Empty;
	public int currentCount = 0;
	public int totalCount = 1;
	public int experience = 0;
	public int points = 0;
	public bool changed = false;

	/// <summary>
	/// True once currentCount reaches totalCount; with the default totalCount of 1, a single
	/// increment unlocks it.
	/// </summary>
	public bool IsAchieved {
		get {
			return currentCount >= totalCount;
		}
	}
}

public class AchievementManager {
	/// <summary>
	/// One manager per UserProfile, shared by every caller of GetInstance; nothing in this class
	/// removes entries.
	/// </summary>
	private static Dictionary<UserProfile, AchievementManager> instances = new Dictionary<UserProfile, AchievementManager>();

	private const string KEY_PREFIX = "ACHIEVEMENT_";

	public UserProfile profile;

	protected Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
	/// <summary>
	/// Filled by Init; constructors copy fields out of these, so per-profile counts never touch the
	/// templates, and experience is not copied, so it stays 0.
	/// </summary>
	protected static List<Achievement> achievementTemplates = new List<Achievement>();
	// ========================================
	protected AchievementManager() {
		// Each template becomes a fresh Achievement with count 0 and changed false; a later
		// duplicate id overwrites the earlier entry.
		if (achievementTemplates.Count > 0) {
			for (int i = 0; i < achievementTemplates.Count; i++) {
				Achievement template = new Achievement();
				template.id = achievementTemplates[i].id;
				template.platformId = achievementTemplates[i].platformId;
				template.title = achievementTemplates[i].title;
				template.description = achievementTemplates[i].description;
				template.iconResource = achievementTemplates[i].iconResource;
				template.totalCount = achievementTemplates[i].totalCount;
				template.points = achievementTemplates[i].points;
				template.changed = false;
				template.currentCount = 0;
				achievements[template.id] = template;
			}
		}

		Debug.Log("Base achievement manager created with " + achievements.Count + " achievements");
	}

	/// <summary>
	/// A null profile gives null; otherwise the cached manager is returned, or a
	/// SteamAchievementManager is created, its profile field set after construction, and cached.
	/// </summary>
	public static AchievementManager GetInstance(UserProfile profile) {
		if (profile == null) {
			return null;
		}

		// Check if we already have an instance for this profile
		AchievementManager inst = null;
		if (instances.TryGetValue(profile, out inst)) {
			return inst;
		}

		// Otherwise create one
		Debug.Log("Creating AchievementManager instance for user: "+profile.DisplayName);

		inst = new SteamAchievementManager(profile);
		inst.profile = profile;

		// Store the instance
		instances[profile] = inst;
		return inst;
	}

	public static bool HasInstance(UserProfile profile) {
		return instances.ContainsKey(profile);
	}

	/// <summary>
	/// Copies into a new array, so callers can iterate while instances changes.
	/// </summary>
	public static AchievementManager[] AllInstances {
		get {
			AchievementManager[] list = new AchievementManager[instances.Count];
			instances.Values.CopyTo(list, 0);
			return list;
		}
	}

	/// <summary>
	/// text is a JSON array of objects; with clearTemplates the templates are rebuilt, otherwise
	/// only titles and descriptions are re-translated by position and pushed into existing
	/// managers. A missing "ID", "Description" or "TotalCount" key throws KeyNotFoundException.
	/// </summary>
	public static void Init(string text, bool clearTemplates = true) {
		List<object> data = Json.Deserialize(text) as List<object>;

		// Initialize achievements from the language text
		if (clearTemplates) {
			// Remove any additional achievements already initialized
			achievementTemplates.Clear();

			foreach (object o in data) {
				Dictionary<string,object> d = (Dictionary<string,object>)o;
				Achievement template = new Achievement();
				template.id = (string)d["ID"];
				if (d.ContainsKey("SteamID")) {
					template.platformId = (string)d["SteamID"];
				}
				// platformId falls back to id when "SteamID" is missing or empty.
				if (string.IsNullOrEmpty(template.platformId)) {
					template.platformId = template.id;
				}

				string str_phrase_id = (string)d["Description"];
				PhraseID phrase_id = PhraseID.INVALID;
				if (EnumHelpers<PhraseID>.TryConvert(str_phrase_id, out phrase_id)) {
					template.description = LanguageUtils.GetTranslation(phrase_id);
				}
				else {
					// An unknown phrase name is kept with a leading asterisk, e.g. "ACH_FOO"
					// becomes "*ACH_FOO".
					template.description = "*"+str_phrase_id;
				}

				if (d.ContainsKey("Title")) {
				    str_phrase_id = (string)d["Title"];
				    phrase_id = PhraseID.INVALID;
				    if (EnumHelpers<PhraseID>.TryConvert(str_phrase_id, out phrase_id)) {
				      template.title = LanguageUtils.GetTranslation(phrase_id);
				    }
				    else {
						template.title = "*"+str_phrase_id;
				    }
				}

				if (d.ContainsKey("IconResource")) {
					template.iconResource = (string)d["IconResource"];
				}

				// MiniJSON yields integers as long, so the boxed value must be unboxed to long
				// before narrowing; a direct int cast would throw InvalidCastException.
				template.totalCount = (int)(long)d["TotalCount"];
				if (d.ContainsKey("Points")) {
					template.points = (int)(long)d["Points"];
				}
				template.changed = false;
				template.currentCount = 0;
				achievementTemplates.Add(template);
			}
		}
		else if (achievementTemplates.Count > 1) {
			// data[i] is matched to achievementTemplates[i] by position; more data entries than
			// templates throws ArgumentOutOfRangeException.
			for (int i = 0; i < data.Count; i++) {
				Dictionary<string,object> d = (Dictionary<string,object>)data[i];

				string str_phrase_id = (string)d["Description"];
				PhraseID phrase_id = PhraseID.INVALID;
				if (EnumHelpers<PhraseID>.TryConvert(str_phrase_id, out phrase_id)) {
					achievementTemplates[i].description = LanguageUtils.GetTranslation(phrase_id);
				}
				else {
					achievementTemplates[i].description = "*"+str_phrase_id;
				}

				if (d.ContainsKey("Title")) {
				    str_phrase_id = (string)d["Title"];
				    phrase_id = PhraseID.INVALID;
				    if (EnumHelpers<PhraseID>.TryConvert(str_phrase_id, out phrase_id)) {
				      achievementTemplates[i].title = LanguageUtils.GetTranslation(phrase_id);
				    }
				    else {
						achievementTemplates[i].title = "*"+str_phrase_id;
				    }
				}
			}

			// For each manager, walks the templates by index up to its achievement count and
			// copies title and description onto the achievement with the same id.
			foreach (var inst in instances) {
				Dictionary<string, Achievement> profileAchievements = inst.Value.achievements;
				for (int i = 0; i < profileAchievements.Count; i++) {
					Achievement template = achievementTemplates[i];
					Achievement a = profileAchievements[template.id];
					a.title = template.title;
					a.description = template.description;
				}
			}
		}
	}

	/// <summary>
	/// True once Init has added at least one template.
	/// </summary>
	public static bool HasInitialized {
		get {
			return achievementTemplates.Count > 0;
		}
	}
	// ========================================
	public static event System.Action OnSync;
	public static event System.Action<UserProfile, Achievement> OnComplete;

	public virtual bool Ready {
		get {
			return true;
		}
	}

	/// <summary>
	/// Overwrites every currentCount with the stored value, 0 when absent, without touching changed
	/// flags or raising OnComplete.
	/// </summary>
	public virtual void Load() {
		foreach(Achievement a in achievements.Values) {
			a.currentCount = profile.GetInt(KEY_PREFIX + a.id, 0);
		}
	}
	// ========================================
	public void Sync() {
		foreach(Achievement a in achievements.Values) {
			profile.SetInt(KEY_PREFIX + a.id, a.currentCount);
		}

		if (OnSync != null) {
			OnSync();
		}
	}
	// ========================================
	public void SetCount(string id, int step, bool onlyIncrease = false) {
		Achievement a = null;
		if (achievements.TryGetValue(id, out a)) {
			if (!onlyIncrease || step > a.currentCount) {
				if (a.currentCount < a.totalCount) {
					UpdateAchievement(a, step);
				}
			}
		}
		else {
			Debug.LogError("Failed to find achievement \"" + id + "\"");
		}
	}
	// ========================================
	public bool IncrementCount(string id) {
		return IncrementCountBy(id, 1);
	}

	/// <summary>
	/// Clamps at totalCount: current 4, total 5 and increment 3 give 5. Returns true whenever the
	/// entry exists and was not yet achieved, even when an increment of 0 changes nothing.
	/// </summary>
	public bool IncrementCountBy(string id, int increment) {
		Achievement a = null;
		if (achievements.TryGetValue(id, out a)) {
			if (a.currentCount < a.totalCount) {
				int newCount = a.currentCount + increment;
				if (newCount > a.totalCount) {
					newCount = a.totalCount;
				}

				UpdateAchievement(a, newCount);
				return true;
			}
		}
		else {
			Debug.LogError("Failed to find achievement \"" + id + "\"");
		}
		return false;
	}
	// ========================================
	public Achievement GetAchievement(string id) {
		Achievement a = null;
		if (achievements.TryGetValue(id, out a)) {
			return a;
		}
		return null;
	}

	/// <summary>
	/// Linear scan; when several share a platformId, the first in dictionary order is returned.
	/// </summary>
	public Achievement GetAchievementFromPlatformID(string id) {
		foreach(KeyValuePair<string, Achievement> kvp in achievements) {
			if (kvp.Value.platformId == id) {
				return kvp.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Updates the achievement to the specified step and raises OnComplete when it becomes unlocked.
	/// </summary>
	/// <param name="a">Achievement to update</param>
	/// <param name="step">Step number for achievements with intermediate steps</param>
	protected virtual void UpdateAchievement(Achievement a, int step, bool canSendEvent = true) {
		// An unchanged count is a no-op, so repeating the same step neither re-fires OnComplete
		// nor rewrites the profile.
		if (a.currentCount != step) {
			a.currentCount = step;
			a.changed = true;

			if (a.currentCount >= a.totalCount && canSendEvent) {
				if (OnComplete != null) {
					OnComplete(profile, a);
				}
			}
			
			// Each change is persisted right away, so Sync is not needed for the count to reach
			// the profile.
			profile.SetInt(KEY_PREFIX + a.id, a.currentCount);
		}
	}

	/// <summary>
	/// Returns a new list, so callers can change it without altering the dictionary.
	/// </summary>
	public List<Achievement> GetAchievementList() {
		List<Achievement> list = new List<Achievement>();
		foreach (Achievement a in achievements.Values) {
			list.Add(a);
		}
		return list;
	}
}
