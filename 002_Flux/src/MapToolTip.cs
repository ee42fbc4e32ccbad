/*
 * Sets the tooltip text to the map point's translated label, or to the raw label as a fallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapToolTip : MonoBehaviour 
{
	public Text tooltip;

	public float offset =-200;

	public void UpdateTooltip(MapPointOfInterest mapPoint)
	{
		try
		{
			PhraseID id = (PhraseID) System.Enum.Parse(typeof(PhraseID), mapPoint.label);
			tooltip.text = LanguageUtils.GetTranslation(id);
		}
		catch (System.Exception)
		{
			// Any exception, such as a label that names no PhraseID, shows the label after an
			// asterisk.
			tooltip.text = "*"+mapPoint.label;
		}
	}
}
