/*
 * Shows a critical hit multiplier as "X" followed by the number; the setter refreshes the text
 * only while the component is enabled and active.
 */
using UnityEngine;
using UnityEngine.UI;

public class CriticalHitText : MonoBehaviour
{
	public Text text;

	int multiplier = 2;
	public int Multiplier
	{
		get
		{
			return multiplier;
		}

		set
		{
			multiplier = value;
			if (enabled && gameObject.activeSelf)
			{
				text.text = "X" + multiplier;
			}
		}
	}

	void Start()
	{
		if (text != null)
		{
			text.text = "X" + multiplier;
		}
	}
}
