/*
 * Localizes a DropDownList. Each entry of phraseTexts names a PhraseID, and its translation
 * replaces the label of the item at the same index. This runs on enable, and also every frame when
 * checkInUpdate is set. The main label's font follows LanguageUtils.FontOverride, and the first
 * font seen is saved so it can be restored once the override is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (DropDownList))]
public class TranslationDropDown : MonoBehaviour
{
	public string[] phraseTexts;
	public bool checkInUpdate;
	private DropDownList dropDown;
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
		if (dropDown == null)
		{
			dropDown = GetComponent<DropDownList>();
		}
			
		if (dropDown != null)
		{
			if (LanguageUtils.FontOverride != null && dropDown.mainLabel.font != LanguageUtils.FontOverride)
			{
				// Save the default value.
				if (defaultFont == null)
				{
					defaultFont = dropDown.mainLabel.font;
				}
				
				dropDown.mainLabel.font = LanguageUtils.FontOverride;
			}
			else if (LanguageUtils.FontOverride == null && defaultFont != null && dropDown.mainLabel.font != defaultFont)
			{
				dropDown.mainLabel.font = defaultFont;
			}
			
			for (int i = 0; i < phraseTexts.Length; i++)
			{
				PhraseID phraseID = PhraseID.None;
				// An entry that fails to convert counts as None, so its item gets an asterisk flag
				// instead of a translation.
				if (EnumHelpers<PhraseID>.TryConvert(phraseTexts[i], out phraseID) == false)
				{
					phraseID = PhraseID.None;
				}
				
				if (i < dropDown.items.Length)
				{
					if (phraseID == PhraseID.None)
					{
						// Surround with asterisks to indicate an error condition.
						string phraseText = dropDown.items[i].label;
						// This check stops repeated calls from stacking marks, so "Size" becomes
						// "*Size" once and then stays that way.
						if (!phraseText.StartsWith("*"))
						{
							phraseText = "*" + phraseText;
						}
						dropDown.items[i].label = phraseText;
					}
					else
					{
						dropDown.items[i].label = LanguageUtils.GetTranslation(phraseID);
					}
				}
			}
			
			// Refreshes the visible text from the selected item, because its label may have just
			// changed.
			dropDown.mainLabel.text = dropDown.items[dropDown.SelectedIndex].label;
		}
	}
}
