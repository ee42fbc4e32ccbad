using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent (typeof (Text))]
public class TranslationText : MonoBehaviour
{
	public bool checkInUpdate;
	private Text text;
	private Font defaultFont;
	
	public string phraseText = string.Empty;
	public bool retainExistingQuads = true;
	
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
	
	/// <summary>
	/// Overridable so subclasses can choose the phrase, such as per platform.
	/// </summary>
	public virtual string PhraseText
	{
		get
		{
			return this.phraseText;
		}
	}
	
	public void TriggerTranslationUpdate ()
	{
		if (text == null)
		{
			text = GetComponent<Text>();
		}
			
		if (text != null)
		{
			// An override font replaces the text's font; the original is kept to restore when the
			// override goes away.
			if (LanguageUtils.FontOverride != null && text.font != LanguageUtils.FontOverride)
			{
				// Save the default value.
				if (defaultFont == null)
				{
					defaultFont = text.font;
				}
				
				text.font = LanguageUtils.FontOverride;
			}
			else if (LanguageUtils.FontOverride == null && defaultFont != null && text.font != defaultFont)
			{
				text.font = defaultFont;
			}
			
			PhraseID phraseID = PhraseID.None;
			if (EnumHelpers<PhraseID>.TryConvert(this.PhraseText, out phraseID) == false)
			{
				phraseID = PhraseID.None;
			}
			
			// Unknown or missing phrase names keep the text and mark it with one leading asterisk.
			if (phraseID == PhraseID.None)
			{
				// Surround with asterisks to indicate an error condition.
				string phraseText = text.text;
				if (!phraseText.StartsWith("*"))
				{
					phraseText = "*" + phraseText;
				}
				text.text = phraseText;
			}
			else
			{
				// If "retainExistingQuads" is set to <code>true</code> find any "quad"s in the Text and retain them in the translation.
				List<string> existingStringTagList = null;
				if (this.retainExistingQuads)
				{
					// Gather up all "<quad ... />" and "<color=#ffffffff><quad... /></color>" tags in the string.
					string currentString = text.text;
					// Collects each quad tag, or a colour tag wrapping one, in order of
					// appearance, to carry over into the translation.
					for (int i = 0; i < currentString.Length; )
					{
						int quadIndex = currentString.IndexOf("<quad", i);
						if (quadIndex < 0)
						{
							// No more occurrences found, exit.
							i = currentString.Length;
							break;
						}
						
						// Searches from i, not quadIndex, so a "/>" earlier than the quad would be
						// matched.
						int closingIndex = currentString.IndexOf("/>", i);
						int colorTagOpeningIndex = currentString.IndexOf("<color", i);
						int colorTagClosingIndex = currentString.IndexOf("</color>", i);
						
						if (closingIndex >= 0)
						{
							int startIndex = quadIndex;
							int endIndex = closingIndex + 2;
							
							if (colorTagOpeningIndex >= 0 &&
								colorTagOpeningIndex < quadIndex &&
								colorTagClosingIndex >= 0 &&
								colorTagClosingIndex > closingIndex)
							{
								startIndex = colorTagOpeningIndex;
								// 8 is the length of "</color>", so the closing tag is included.
								endIndex = colorTagClosingIndex + 8;
							}
							
							if (existingStringTagList == null)
							{
								existingStringTagList = new List<string>();
							}
							
							string matchText = currentString.Substring(startIndex, (endIndex - startIndex));
							existingStringTagList.Add(matchText);
							
							i = endIndex;
						}
						else
						{
							// No more occurrences found, exit.
							i = currentString.Length;
							break;
						}
					}
				}
				
				string translatedString = LanguageUtils.GetTranslation(phraseID);
				
				// Check for custom string tags from the existing text.
				if (this.retainExistingQuads && existingStringTagList != null && existingStringTagList.Count > 0)
				{
					// Each "<quad>" placeholder in the translation takes the next saved tag, in
					// the original order.
					string currentString = translatedString;
					
					// Replace all "<quad>" tags in the translated text with the string tags from the existing text.
					for (int i = 0; i < currentString.Length && existingStringTagList.Count > 0; )
					{
						int quadIndex = currentString.IndexOf("<quad>", i);
						if (quadIndex >= 0)
						{
							// 6 is the length of "<quad>".
							currentString = currentString.Remove(quadIndex, 6);
							currentString = currentString.Insert(quadIndex, existingStringTagList[0]);
							// Skips past the inserted tag so it is not searched again.
							i += existingStringTagList[0].Length;
							existingStringTagList.RemoveAt(0);
						}
						else
						{
							// Fewer placeholders than saved tags; the remaining tags are dropped.
							Debug.LogError("No \"quad\" tag found in translation text", this.gameObject);
							break;
						}
					}
					
					translatedString = currentString;
				}
				
				text.text = translatedString;
			}
		}
	}
}
