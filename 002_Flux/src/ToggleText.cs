using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Sets caption text from the toggle's state; the text only updates on change, not at start.
/// </summary>
public class ToggleText : MonoBehaviour
{
	public Text targetText;
	
	private Toggle tog;
	
	public string offText = "OFF";
	public string onText = "ON";
	
	// Use this for initialization
	void Awake ()
	{
		tog = GetComponent<Toggle>();
		
		// The state of the toggle will determine the visible state of the contents.
		tog.onValueChanged.AddListener(OnValueChanged);
	}
	
	void OnValueChanged (bool val)
	{
		if (targetText != null)
		{
			targetText.text = (val) ? onText : offText;
		}
	}
}
