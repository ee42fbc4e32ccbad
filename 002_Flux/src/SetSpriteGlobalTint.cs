/*
 * At Start tints an attached tk2dSprite with GlobalVariables.effectTint, if present.
 */
using UnityEngine;

public class SetSpriteGlobalTint : MonoBehaviour {
	
	void Start () {
		tk2dSprite mySprite = GetComponent<tk2dSprite>();
		
		if(mySprite != null) {
			mySprite.color = GlobalVariables.effectTint;
		}
	}
}
