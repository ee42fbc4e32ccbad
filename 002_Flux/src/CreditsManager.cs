/*
 * A lazily created singleton that holds credits entries grouped by category, parsed from a JSON
 * text asset. Instance creates the object and loads the Data/credits asset whenever its data is
 * still null. Init can also be called directly with text and replaces any existing data.
 * CategoryToString returns a localized heading for each category.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreditsManager
{
	public enum CreditsCategory
	{
		Art,
		Development,
		SoundDesign,
		ScriptStory,
		VoiceActors,
		SpecialThanks,
		/// <summary>
		/// A count marker used as the loop bound in Init; no item is ever filed under it.
		/// </summary>
		Total
	}

	public const string ResourceName = "Data/credits";

	public Dictionary<CreditsCategory, List<CreditsItem>> creditsData;

	private static CreditsManager inst;
	public static CreditsManager Instance
	{
		get
		{
			if (inst == null)
			{
				inst = new CreditsManager();
			}

			// If the asset fails to load, creditsData stays null and the load is retried on the
			// next access.
			if (inst.creditsData == null)
			{
				TextAsset data = AssetBundleUtils.LoadAsset<TextAsset>(ResourceName, ".txt");
				if (data != null)
				{
					Init(data.text);
				}
			}
			return inst;
		}
	}

	public static void Init(string text)
	{
		if (inst == null)
		{
			inst = new CreditsManager();
		}

		inst.creditsData = new Dictionary<CreditsCategory, List<CreditsItem>>();
		// Every category gets an empty list first, so lookups by category never miss.
		for (int i = 0; i < (int)CreditsCategory.Total; i++)
		{
			inst.creditsData[(CreditsCategory)i] = new List<CreditsItem>();
		}

		// Expects a JSON array of objects with Role, Person and Category string keys.
		List<object> os = MiniJSON.Json.Deserialize(text) as List<object>;
		foreach (object o in os)
		{
			Dictionary<string, object> keyVal = (Dictionary<string, object>)o;

			CreditsItem item = new CreditsItem();
			item.role = (string)keyVal["Role"];
			item.name = (string)keyVal["Person"];

			string catString = (string)keyVal["Category"];
			// Category strings that match no enum value are filed under SpecialThanks.
			if (!EnumHelpers<CreditsCategory>.TryConvert(catString, out item.category))
			{
				item.category = CreditsCategory.SpecialThanks;
			}

			inst.creditsData[item.category].Add(item);
		}
	}

	public static string CategoryToString(CreditsCategory cat)
	{

		switch (cat)
		{
			case CreditsCategory.Art:
				return LanguageUtils.GetTranslation("CREDITS_ART", "Art");
			case CreditsCategory.Development:
				return LanguageUtils.GetTranslation("CREDITS_DEVELOPMENT", "Development");
			case CreditsCategory.ScriptStory:
				return LanguageUtils.GetTranslation("CREDITS_SCRIPT_STORY", "SCRIPT & STORY");
			case CreditsCategory.SoundDesign:
				return LanguageUtils.GetTranslation("CREDITS_SOUND", "SOUND DESIGN");
			case CreditsCategory.VoiceActors:
				return LanguageUtils.GetTranslation("CREDITS_VOICE", "VOICE ACTORS");
			case CreditsCategory.SpecialThanks:
				return LanguageUtils.GetTranslation("CREDITS_SPECIAL_THANKS", "Special Thanks");
			default:
				// Reached only by Total, which has no translation key.
				return cat.ToString().ToUpper();
		}
	}
}

public class CreditsItem
{
	public string role;
	public string name;
	public CreditsManager.CreditsCategory category;
}
