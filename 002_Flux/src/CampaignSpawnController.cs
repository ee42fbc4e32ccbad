#region using

using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Subclass of WaveSpawner for use with the campaign levels, designed around waves
/// that are spawned manually (in the inspector) instead of the randomized wave
/// and spawn groups in the arena mode.
/// </summary>
public class CampaignSpawnController : WaveSpawnController {

	/// <summary>
	/// If true, the spawner automatically starts spawning without any extra code
	/// </summary>
	public bool spawnOnStart = false;
	
	/// <summary>
	/// A reference to the trigger to be called when all waves are completed.  Should normally be
	/// left blank, unless you need to have many spawners spawn a single set of waves,
	/// all triggering a single trigger.
	/// </summary>
	public TriggerBase allWavesCompleteTrigger = null;
	
	/// <summary>
	/// The number of waves.  Should be the same as the index of the last wave
	/// </summary>
	public int totalWaveCount = 3;
	
	#region Mono behaviour functions
	
	/// <summary>
	/// Starts only if spawnOnStart is set; otherwise waits for TriggerSpawning.
	/// </summary>
	void Start() {
		if (spawnOnStart)
			TriggerSpawning();
	}

	#endregion

	/// <summary>
	/// Manually triggers the spawning of waves, no matter what the value 
	/// of spawnOnStart is
	/// </summary>
	public void TriggerSpawning() {
		this.currentState = ControllerState.BetweenWaves;
		// currentWave holds the number of waves done; the end check compares it with
		// totalWaveCount.
		currentWave = 0;
		currentTime = 0;
		waveCountdown = timeBetweenWaves;
	}
	
	/// <summary>
	/// Resets spawner back to its initial state... i.e. reset wave spawning
	/// </summary>
	public void ResetWaves() {
		currentWave = 0;
		currentState = ControllerState.Idle;
	}
	
	/// <summary>
	/// This algorithm overrides the one in the parent WaveSpawner and just manages
	/// the end of each wave by counting the number of times NotifyWaveEnd is called
	/// </summary>
	protected override void NotifyWaveEnd ()
	{
		base.NotifyWaveEnd();
		
		// Uses greater-or-equal so the end still fires if currentWave runs past totalWaveCount.
		if (currentWave >= totalWaveCount) {
			currentState = ControllerState.Dead;
			// Since there are no more wave, call to end
			if (this.allWavesCompleteTrigger != null){
				// Fires once, on the wave end that reaches the count, since the state then becomes
				// Dead.
				this.allWavesCompleteTrigger.ForceTrigger(this.gameObject, null);
				
			}
		}
	}
	
	#region Gizmos
	
	void OnDrawGizmosSelected()
	{
		if (spawnPoints != null)
		{
			for (int i = 0; i < spawnPoints.Length; ++i)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(spawnPoints[i].position, spawnOffsetDistance);
				
				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(spawnPoints[i].position, spawnBlockingDistance);
			}
		}
	}
	
	#endregion
}
