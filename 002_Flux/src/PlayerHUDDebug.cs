/*
 * Immediate-mode debug panel for the Vitals component on the same object. It shows health and
 * rage, with buttons that step each by 10 inside 0 and its maximum, plus buttons that set health
 * to full or to 0.
 */
using UnityEngine;

public class PlayerHUDDebug : MonoBehaviour 
{
	Vitals	playerVitals;

	void	Awake()
	{
		playerVitals = GetComponent<Vitals>();
	}

	void	OnGUI()
	{
		// The area starts halfway down the screen; at a screen height of 1080 it is 520 by 520 at
		// (10, 540).
		GUILayout.BeginArea(new Rect(10, .5f * Screen.height, .5f * Screen.height - 20, .5f * Screen.height - 20));

		GUILayout.Label("Health: " + playerVitals.Health);
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("+10"))
		{
			playerVitals.Health = Mathf.Clamp(playerVitals.Health + 10, 0, playerVitals.maxHealth);
		}
		if(GUILayout.Button("-10"))
		{
			playerVitals.Health = Mathf.Clamp(playerVitals.Health - 10, 0, playerVitals.maxHealth);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Max"))
		{
			playerVitals.Health = playerVitals.maxHealth;
		}
		if (GUILayout.Button("Empty"))
		{
			playerVitals.Health = 0;
		}
		GUILayout.EndHorizontal();
		
		GUILayout.Label("Rage: " + playerVitals.Rage);
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("+10"))
		{
			playerVitals.Rage = Mathf.Clamp(playerVitals.Rage + 10, 0, playerVitals.maxRage);
		}
		if(GUILayout.Button("-10"))
		{
			playerVitals.Rage = Mathf.Clamp(playerVitals.Rage - 10, 0, playerVitals.maxRage);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.EndArea();
	}
}
