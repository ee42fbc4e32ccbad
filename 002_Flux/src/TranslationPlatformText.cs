/*
 * Lets the phrase name differ by platform: PhraseText returns the phraseText of the first
 * platformPhrases entry that matches the running platform, and otherwise falls back to the base
 * phraseText.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslationPlatformText : TranslationText
{
	[System.Serializable]
	public class PlatformTranslation
	{
		public RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public string phraseText = string.Empty;
		public string defaultString = string.Empty;
	}
	
	public PlatformTranslation[] platformPhrases;
	
	public override string PhraseText
	{
		get
		{
			for (int i = 0; i < platformPhrases.Length; i++)
			{
				if (platformPhrases[i].platform == Application.platform)
				{
					return platformPhrases[i].phraseText;
				}
			}
			
			return phraseText;
		}
	}
}
