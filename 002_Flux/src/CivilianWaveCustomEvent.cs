/*
 * Adds civilians to protect during a wave. NotifyEventStart, subject to spawnChance, creates a
 * separate object with a copy of the settings. Its Start spawns civilianCount villagers through
 * the controller, set to cower, restricted to the camera, and shows the start message. Update
 * drops dead civilians from the list. At wave end, the object adds 3 seconds between waves, gives
 * each player scorePerSurvivor times the survivor count, and shows the end or failed message. It
 * then destroys itself, and OnDestroy despawns the remaining civilians.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic;
using DarkTonic.MasterAudio;

#endregion

public class CivilianWaveCustomEvent : WaveCustomEvent {
	public float spawnChance = 1;
	public int civilianCount = 1;
	public int scorePerSurvivor;
	public string messageSound = string.Empty;
	public float messageSoundDelay = 0;
	
	public string startMessage = string.Empty;
	public string endMessage = string.Empty;
	public string failedMessage = string.Empty;
	
	public readonly string[] PrefabNames = new string[] {
		"Characters/FriendlyCharacter-MaleVillager"
	};
	
	[HideInInspector]
	public WaveSpawnController parentController;
	
	List<CivilianBrain> spawned = new List<CivilianBrain>();
	
	public override void NotifyEventStart(WaveSpawnController controller)
	{
		if (UnityEngine.Random.value < spawnChance) {
			GameObject go = new GameObject("CivilianWaveCustomEvent");
			CivilianWaveCustomEvent cwe = go.AddComponent<CivilianWaveCustomEvent>();
			cwe.civilianCount = civilianCount;
			cwe.scorePerSurvivor = scorePerSurvivor;
			cwe.messageSound = messageSound;
			cwe.messageSoundDelay = messageSoundDelay;
			cwe.startMessage = startMessage;
			cwe.endMessage = endMessage;
			cwe.failedMessage = failedMessage;
			
			cwe.parentController = controller;
		}
	}
	
	/// <summary>
	/// Returns false for every controller, so the weighted draw in
	/// ArenaSpawnController.OnWavePicked always leaves this event out; it starts only when set as
	/// finalWaveEvent or called directly.
	/// </summary>
	public override bool IsValid(WaveSpawnController controller)
	{
		return false;
	}

	IEnumerator Start() {
		if (parentController == null)
			yield break;
		parentController.OnWaveEnd += OnWaveEnd;
		for (int i = 0; i < civilianCount; ++i)
		{
			// With the single entry in PrefabNames, Range(0, 0) yields index 0.
			GameObject civilianPrefab = (GameObject)Resources.Load(PrefabNames[UnityEngine.Random.Range(0, PrefabNames.Length - 1)]);
			
			GameObject pj = parentController.Spawn(civilianPrefab, true);
			Debug.Log("Spawned civilian: " + pj.name);
			CivilianBrain cb = pj.GetComponent<CivilianBrain>();
			spawned.Add(cb);
			cb.restrictToCamera = true;
			cb.brainType = CivilianBrain.BrainType.CowerAndAvoid;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		if (!string.IsNullOrEmpty(messageSound))
			MasterAudio.PlaySound(messageSound, volumePercentage: 1, delaySound: messageSoundDelay);
		
		SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
		SceneManagerResource<LevelMessage>.Instance.Message = startMessage;
	}
	
	void Update()
	{
		int i = 0;
		// The index only advances when nothing is removed, so consecutive dead entries are not
		// skipped.
		while (i < spawned.Count) {
			if (spawned[i] == null || spawned[i].Vitals.IsDead) {
				spawned.RemoveAt(i);
			} else {
				i++;
			}
		}
	}

	void OnDestroy() {
		if (parentController != null)
			parentController.OnWaveEnd -= OnWaveEnd;

		for (int i = 0; i < spawned.Count; ++i)
		{
			if (spawned[i] != null)
				spawned[i].Despawn();
		}
		
		spawned.Clear();
	}

	protected void OnWaveEnd(int waveNum)
	{
		parentController.AddExtraTimeBetweenWaves(3);
		
		// This holds the survivor count, not a percent: 3 survivors at a scorePerSurvivor of 50
		// give 150.
		int percentSurvived = spawned.Count;
		int score = scorePerSurvivor * percentSurvived;
		
		if (!string.IsNullOrEmpty(messageSound))
			MasterAudio.PlaySound(messageSound, volumePercentage: 1, delaySound: messageSoundDelay);

		SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
		// endMessage is formatted with {0} as survivors, {1} as civilianCount and {2} as score;
		// when no one survives, failedMessage is shown instead.
		SceneManagerResource<LevelMessage>.Instance.Message = spawned.Count == 0 ? failedMessage : string.Format(endMessage, new object[] { spawned.Count, civilianCount, score});
		
		for (int i = 0; i < LevelController.Instance.PlayerCount; ++i) {
			LevelController.Instance.players[i].Stats.CurrentScore += score;
		}
		
		// Destroying the object runs OnDestroy, which unsubscribes and despawns the surviving
		// civilians.
		GameObject.Destroy(this.gameObject);
	}
}
