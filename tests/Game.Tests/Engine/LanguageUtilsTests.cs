/*
 * Checks LanguageUtils' lookup from a phrase text with one line per PhraseID name, by enum value
 * and by key with a fallback. It also checks that a language chosen before the first load survives
 * that load. Dispose puts the static phrase and language state back, so each test starts as if
 * nothing had been loaded.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Engine
{
	public class LanguageUtilsTests : IDisposable
	{
		public LanguageUtilsTests()
		{
			PlayerLoop.Reset();
		}

		public void Dispose()
		{
			GameStatics.ResetLanguage();
		}

		[Fact]
		public void GetTranslationReturnsTheLineOfThePhraseID()
		{
			string text = string.Join("\n", Enum.GetNames(typeof(PhraseID)).Select(n => "text of " + n));
			// The <newline> marker in a phrase comes back as a real line break, as the third
			// assertion shows.
			text = text.Replace("text of MAP_CONFIRM_EXIT", "Exit map?<newline>You will lose progress.");

			LanguageUtils.LoadPhrases(text, true);

			Assert.Equal("text of COMMON_ON", LanguageUtils.GetTranslation(PhraseID.COMMON_ON));
			Assert.Equal("text of COMMON_OFF", LanguageUtils.GetTranslation("COMMON_OFF", "Off"));
			Assert.Equal("Exit map?\nYou will lose progress.", LanguageUtils.GetTranslation(PhraseID.MAP_CONFIRM_EXIT));
			// An unknown key returns its fallback text with a '*' put in front.
			Assert.Equal("*Nope", LanguageUtils.GetTranslation("NO_SUCH_PHRASE", "Nope"));
		}

		// On a Japanese device, English picked before the phrases are first loaded stays the language.
		[Fact]
		public void EnglishChosenBeforeTheFirstLoadIsKeptOnAJapaneseDevice()
		{
			Application.systemLanguage = SystemLanguage.Japanese;
			LanguageUtils.CurrentLanguage = SystemLanguage.English;

			// No phrases are loaded here, so this call makes the first load, which must not
			// replace the English chosen above with the device's Japanese.
			Assert.Equal("Checkpoint Reached", LanguageUtils.GetTranslation(PhraseID.CHECKPOINT_ACTIVATE));
			Assert.Equal(SystemLanguage.English, LanguageUtils.CurrentLanguage);
		}
	}
}
