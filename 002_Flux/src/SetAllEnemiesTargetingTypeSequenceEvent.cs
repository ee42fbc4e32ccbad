/*
 * Sets one targeting type on every enemy listed in the AI blackboard and makes enabled enemies
 * pick a new target straight away.
 */
using WellFired;

[USequencerEvent("Gameplay/Set All Enemies Targeting Type")]
[USequencerFriendlyName("Set All Enemies Targeting Type")]
public class SetAllEnemiesTargetingTypeSequenceEvent : USEventBase {

	public EnemyBrain.TargetingType targetingType;

	public override void FireEvent()
	{
		if (AIBlackboard.Instance != null) {
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
				EnemyBrain enemy = AIBlackboard.Instance.Enemies[i];
				enemy.targetingType = this.targetingType;
				// Disabled enemies still take the new type but are not forced to retarget now.
				if (enemy.enabled) {
					enemy.ForceUpdateTarget();
				}
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}
