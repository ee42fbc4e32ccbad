// J40: a typed set_language loads the Japanese phrase file and every canvas retranslates its texts;
// a profile's stored language is used only when it is offered at runtime.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The current language is static, so the constructor and Dispose both reset it; otherwise the
/// Japanese test would leave later tests reading Japanese phrases instead of English.
/// </summary>
public class LocalisationTests : IDisposable
{
	public LocalisationTests()
	{
		PlayerLoop.Reset();
		GameStatics.ResetLanguage();
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		GameStatics.ResetLanguage();
	}

	[Fact]
	public void TypedSetLanguageJaLoadsJapanesePhrasesAndRetranslatesCanvasTexts()
	{
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		GameObject label = new GameObject("CheckpointLabel");
		label.transform.SetParent(canvas.transform, false);
		Text text = label.AddComponent<Text>();
		TranslationText translation = label.AddComponent<TranslationText>();
		translation.phraseText = "CHECKPOINT_ACTIVATE";
		// The text is translated before the switch, so the final asserts show that set_language
		// retranslates texts that already exist, not only new ones.
		translation.TriggerTranslationUpdate();
		Assert.Equal("Checkpoint Reached", text.text);

		// RunCommand returns the console output, which ends with a newline.
		Assert.Equal("Set language to Japanese" + Environment.NewLine, Program.RunCommand("set_language ja"));

		Assert.Equal(SystemLanguage.Japanese, LanguageUtils.CurrentLanguage);
		Assert.Equal("チェックポイント到達", LanguageUtils.GetTranslation(PhraseID.CHECKPOINT_ACTIVATE));
		// The table answers lookups by string key as well as by PhraseID.
		Assert.Equal("無効", LanguageUtils.GetTranslation("INVALID"));
		Assert.Equal("チェックポイント到達", text.text);
		// Switching to Japanese also replaces the text's font with the override font.
		Assert.Same(LanguageUtils.FontOverride, text.font);
	}

	[Fact]
	public void UnsupportedLanguagesAreRefusedAndLeaveThePhrasesAlone()
	{
		// "fr" maps to a language that is not offered, while "xx" maps to none; both leave English
		// in place.
		Assert.StartsWith("error: Language French not currently supported", Program.RunCommand("set_language fr"));
		Assert.StartsWith("error: SystemLanguage cannot be found from the code xx", Program.RunCommand("set_language xx"));

		Assert.Equal(SystemLanguage.English, LanguageUtils.CurrentLanguage);
		Assert.Equal("Checkpoint Reached", LanguageUtils.GetTranslation(PhraseID.CHECKPOINT_ACTIVATE));
	}

	[Fact]
	public void StoredProfileLanguageIsUsedOnlyWhenOfferedAtRuntime()
	{
		SimulatedUserProfile profile = new SimulatedUserProfile("LocalisationTests");
		Application.systemLanguage = SystemLanguage.German;
		// German is not offered and nothing is stored, so English is chosen.
		Assert.Equal(SystemLanguage.English, GlobalUtils.SelectLanguage(profile));

		profile.SetInt("Gameplay_Language", (int)SystemLanguage.Japanese);
		Assert.Equal(SystemLanguage.Japanese, GlobalUtils.SelectLanguage(profile));

		profile.SetInt("Gameplay_Language", (int)SystemLanguage.French);
		// A stored language that is not offered is ignored in the same way, giving English.
		Assert.Equal(SystemLanguage.English, GlobalUtils.SelectLanguage(profile));
	}

	[Fact]
	public void TextFileInPersistentDataPathOverridesTheResource()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		string overridePath = Path.Combine(Application.persistentDataPath, "build_number.txt");
		Assert.Equal("1", TextResourcesUtils.LoadStringResource("build_number"));

		File.WriteAllText(overridePath, "local build 7");
		try
		{
			Assert.Equal("local build 7", TextResourcesUtils.LoadStringResource("build_number"));
		}
		finally
		{
			// Deleting in finally keeps a failed assert from leaving the override behind for other
			// tests.
			File.Delete(overridePath);
		}
		// A resource that does not exist yields an empty string rather than an exception.
		Assert.Equal(string.Empty, TextResourcesUtils.LoadStringResource("no_such_text"));
	}
}
