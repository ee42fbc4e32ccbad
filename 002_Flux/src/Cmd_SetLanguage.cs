/*
 * Switches the translation language from a language code. The code is mapped to a SystemLanguage
 * and checked against the runtime supported list, then stored as the current language. Phrases are
 * then reloaded and each active Canvas is told to refresh its text. Auto-completion offers the
 * codes of the supported languages.
 */
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "set_language", Description = "Sets the current language code used for the translation system.")]
public class Cmd_SetLanguage : CPlayModeCommand
{
	/// <summary>
	/// Filled on the first auto-complete and then kept for later calls; it is returned without
	/// filtering by the token.
	/// </summary>
	private static List<string> autoCompleteResults = new List<string>();
	
	public void Execute( string languageCode )
	{
		SystemLanguage? new_language = LanguageUtils.GetSystemLanguageFromCode( languageCode );
		
		
		if ( new_language.HasValue )
		{			
			bool found_language = false;
			
			// A code can map to a valid SystemLanguage that is still absent from this list, which
			// gives the "not currently supported" error.
			foreach ( SystemLanguage language in LanguageUtils.RuntimeSupportedLanguages )
			{
				if ( language == new_language.Value )
				{
					found_language = true;
					break;
				}
			}
			
			if ( found_language )
			{
				LanguageUtils.CurrentLanguage = new_language.Value;
				LanguageUtils.LoadPhrases( string.Empty, true );
				
				Print( "Set language to " + LanguageUtils.CurrentLanguage );
				
				Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();
				
				foreach ( Canvas canvas in canvases )
				{
					// FindObjectsOfType returns only active canvases. BroadcastMessage reaches
					// each of their child objects, and DontRequireReceiver avoids an error where
					// no component has the method.
					canvas.BroadcastMessage( "TriggerTranslationUpdate", SendMessageOptions.DontRequireReceiver );
				}
			}
			else
			{
				PrintError( "Language " + new_language.Value + " not currently supported" );
			}
		}
		else
		{
			PrintError( "SystemLanguage cannot be found from the code " + languageCode );
		}
	}
	
	protected override IList<string> AutoCompleteArgs(string commandLine, string token )
	{
		if ( autoCompleteResults.Count == 0 )
		{
			foreach ( SystemLanguage language in LanguageUtils.RuntimeSupportedLanguages )
			{
				autoCompleteResults.Add( LanguageUtils.GetCodeFromSystemLanguage( language ) );
			}
		}
		
		return autoCompleteResults;
	}
}
