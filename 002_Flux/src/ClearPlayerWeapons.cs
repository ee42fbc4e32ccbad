/*
 * Asks the level controller to clear the players' weapons when triggered, and does nothing if no
 * level controller exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Clear Player Weapons")]
public class ClearPlayerWeapons : TriggerHandler
{
	public override void HandleTrigger(GameObject other, object[] args)
	{
        if(LevelController.Instance != null)
        {
            LevelController.Instance.ClearPlayerWeapons();
        }
	}
}
