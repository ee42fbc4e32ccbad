/*
 * Shows the score-screen model for a character: SetPlayerCharacter hides all three objects, then
 * activates only the matching one, so any other value leaves all of them hidden.
 */
using UnityEngine;

public class ScoreScreenCharacterObject : MonoBehaviour
{
	public GameObject caradocObject;
	public GameObject brennusObject;
	public GameObject guinevereObject;

	public void SetPlayerCharacter(PlayerCharacter playerCharacter)
	{	
		caradocObject.SetActive(false);
		brennusObject.SetActive(false);
		guinevereObject.SetActive(false);
		
		// enable the active player character
		switch (playerCharacter)
		{
			case PlayerCharacter.Caradoc:
				caradocObject.SetActive(true);
				break;
			case PlayerCharacter.Brennus:
				brennusObject.SetActive(true);
				break;
			case PlayerCharacter.Guinevere:
				guinevereObject.SetActive(true);
				break;
		}
	}
}
