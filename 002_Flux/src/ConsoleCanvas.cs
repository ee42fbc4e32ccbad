using LunarPlugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The console's window: the input line and the history of typed commands, which ConsolePopup
/// keeps in the game session between openings.
/// </summary>
public class ConsoleCanvas : MonoBehaviour
{
	public InputField inputField;

	private List<string> history = new List<string>();

	void Awake()
	{
		inputField.onEndEdit.AddListener(OnLineEntered);
	}

	/// <summary>
	/// Keeps the entered line in the history and runs it through the console.
	/// </summary>
	private void OnLineEntered(string line)
	{
		history.Add(line);
		Lunar.Execute(line);
	}

	public List<string> GetHistory()
	{
		return history;
	}

	public void SetHistory(List<string> lines)
	{
		history = new List<string>(lines);
	}

	/// <summary>
	/// Gives the input line the focus again, so typing goes on after a click elsewhere.
	/// </summary>
	public void ForceSelectInput()
	{
		if (inputField != null && EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(inputField.gameObject);
		}
	}
}
