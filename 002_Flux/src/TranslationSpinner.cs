/*
 * Localizes a Spinner's items. Each non-empty entry of phraseTexts names a PhraseID that is
 * translated into the item at the same index, and a name that resolves to None is marked with a
 * leading asterisk. The label font follows LanguageUtils.FontOverride and goes back to the saved
 * original once the override is cleared. This runs on enable, and every frame when checkInUpdate
 * is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent (typeof (Spinner))]
public class TranslationSpinner : MonoBehaviour
{
	public string[] phraseTexts;
	public bool checkInUpdate;
	private Spinner spinner;
	private Font defaultFont;
	
	// Use this for initialization
	void OnEnable ()
	{
		TriggerTranslationUpdate();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (checkInUpdate)
		{
			TriggerTranslationUpdate();
		}
	}

	public void TriggerTranslationUpdate ()
	{
		if (spinner == null)
		{
			spinner = GetComponent<Spinner>();
		}
			
		if (spinner != null)
		{
			if (LanguageUtils.FontOverride != null && spinner.mainLabel.font != LanguageUtils.FontOverride)
			{
				// Save the default value.
				if (defaultFont == null)
				{
					defaultFont = spinner.mainLabel.font;
				}
				
				spinner.mainLabel.font = LanguageUtils.FontOverride;
			}
			else if (LanguageUtils.FontOverride == null && defaultFont != null && spinner.mainLabel.font != defaultFont)
			{
				spinner.mainLabel.font = defaultFont;
			}
			
			// The edits are made on a copy, and the whole list is then handed back through
			// SetItems.
			List<string> items = new List<string>(spinner.Items);
			
			for (int i = 0; i < phraseTexts.Length; i++)
			{
				// An empty entry leaves its matching item untouched, so only some items need
				// phrase names.
				if (!string.IsNullOrEmpty(phraseTexts[i]))
				{
					PhraseID phraseID = EnumHelpers<PhraseID>.Convert(phraseTexts[i]);
					
					if (i < items.Count)
					{
						if (phraseID == PhraseID.None)
						{
							// Surround with asterisks to indicate an error condition.
							string phraseText = items[i];
							if (!phraseText.StartsWith("*"))
							{
								phraseText = "*" + phraseText;
							}
							items[i] = phraseText;
						}
						else
						{
							items[i] = LanguageUtils.GetTranslation(phraseID);
						}
					}
				}
			}
			
			if (items.Count > 0)
			{
				// The index is saved and restored around SetItems so the spinner stays on the same
				// position after its items are replaced.
				int spinnerIndex = spinner.CurrentIndex;
				spinner.SetItems(items);
				spinner.CurrentIndex = spinnerIndex;
			}
		}
	}
}
