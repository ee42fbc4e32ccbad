/*
 * When fired, asks the level controller to transform the players into Wulvers, but only if a level
 * controller exists. The other hooks do nothing.
 */
using UnityEngine;

[WellFired.USequencerEvent("Gameplay/Spawn Wulvers")]
[WellFired.USequencerFriendlyName("Spawn Wulvers")]
public class SpawnWulversSequenceEvent : WellFired.USEventBase
{
	public override void FireEvent()
	{
		if (LevelController.Instance != null)
		{
			LevelController.Instance.TransformPlayersToWulvers(true);
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
