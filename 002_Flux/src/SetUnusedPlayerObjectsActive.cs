/*
 * When triggered, finds which of the three player characters nobody is playing, picks one of them
 * at random and sets that character's object list active or inactive.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Set Unused Player Objects Active")]
public class SetUnusedPlayerObjectsActive : TriggerHandler {
	public bool handleInBeastMode = false;
	public GameObject[] caradocObjects;
	public GameObject[] brennusObjects;
	public GameObject[] guinevereObjects;

	public bool activate = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		// Beast campaign sessions are skipped unless handleInBeastMode is set.
		if(!handleInBeastMode && GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast) {
			return;
		}

		List<PlayerCharacter> unusedCharacters = new List<PlayerCharacter>();

		// Indices 0 to 2 are compared with each player's character type as an int; with players on
		// 0 and 2, only 1 is unused.
		for(int i = 0; i < 3; ++i) {
			bool foundCharacter = false;

			for (int j = 0; j < LevelController.Instance.PlayerCount; ++j) {
				if(((int)LevelController.Instance.players[j].playerCharacterType) == i) {
					foundCharacter = true;
				}
			}

			if(!foundCharacter) {
				unusedCharacters.Add((PlayerCharacter)i);
			}
		}

		// When every character is in use, nothing changes.
		if(unusedCharacters.Count > 0) {
			PlayerCharacter assignedCharacter = unusedCharacters[UnityEngine.Random.Range(0, unusedCharacters.Count)];

			GameObject[] objects = null;

			switch(assignedCharacter) {
				case PlayerCharacter.Caradoc:
					objects = caradocObjects;
					break;
				case PlayerCharacter.Brennus:
					objects = brennusObjects;
					break;
				case PlayerCharacter.Guinevere:
					objects = guinevereObjects;
					break;
			}

			if(objects != null) {
				for(int i = 0; i < objects.Length; ++i) {
					objects[i].SetActive(activate);
				}
			}
		}
	}
}
