/*
 * Runs a bomb barrage during one wave. The configured instance only acts as a template:
 * NotifyEventStart, subject to spawnChance, creates a new GameObject carrying a copy of the
 * settings and the controller. The copy's Start subscribes to the controller's wave-end event and
 * waits a random time. It then optionally shows a message and sound, and places the barrage 15
 * units above the first player. Wave end destroys the copy, and its OnDestroy unsubscribes and
 * removes the barrage if the barrage still exists.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic;
using DarkTonic.MasterAudio;

#endregion

public class BombBarrageWaveCustomEvent : WaveCustomEvent {
	public GameObject barragePrefab;
	public float spawnChance = 1;
	public float minWaitTime = 1f;
	public float maxWaitTime = 3f;
	public float barrageLifetime = 10f;
	public string messageSound = string.Empty;
	public float messageSoundDelay = 0f;
	
	public string startMessage = string.Empty;
	
	[HideInInspector]
	public WaveSpawnController parentController;
	
	/// <summary>
	/// Held so that OnDestroy can remove the barrage when the wave ends before TimedDestroy does.
	/// </summary>
	GameObject barrageSpawner = null;
	
	public override void NotifyEventStart(WaveSpawnController controller)
	{
		// A spawnChance of 0 never starts the barrage.
		if (UnityEngine.Random.value < spawnChance)
		{
			GameObject go = new GameObject("BombBarrageWaveCustomEvent");
			BombBarrageWaveCustomEvent bwe = go.AddComponent<BombBarrageWaveCustomEvent>();
			bwe.minWaitTime = minWaitTime;
			bwe.maxWaitTime = maxWaitTime;
			bwe.barragePrefab = barragePrefab;
			bwe.barrageLifetime = barrageLifetime;
			bwe.messageSound = messageSound;
			bwe.messageSoundDelay = messageSoundDelay;
			bwe.startMessage = startMessage;
			
			bwe.parentController = controller;
		}
	}
	
	
	public override bool IsValid(WaveSpawnController controller)
	{
		// Start later reads Players[0], so the event needs at least one player on the blackboard
		// when it is picked.
		return AIBlackboard.Instance.Players.Count > 0;
	}

	IEnumerator Start() {
		// The template never receives a controller, so only the copies made by NotifyEventStart
		// run past this point.
		if (parentController == null)
			yield break;
		parentController.OnWaveEnd += OnWaveEnd;
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(minWaitTime, maxWaitTime));
		
		if (!string.IsNullOrEmpty(startMessage))
		{
			if (!string.IsNullOrEmpty(messageSound))
				MasterAudio.PlaySound(messageSound, volumePercentage: 1, delaySound: messageSoundDelay);
			
			SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
			SceneManagerResource<LevelMessage>.Instance.Message = startMessage;
		}
		
		GameObject barrage = (GameObject)GameObject.Instantiate(this.barragePrefab);
		barrage.transform.position = AIBlackboard.Instance.Players[0].transform.position + Vector3.up * 15;
		this.barrageSpawner = barrage;
		
		// TimedDestroy removes the barrage after barrageLifetime seconds, even if the wave is
		// still running.
		TimedDestroy td = barrage.AddComponent<TimedDestroy>();
		td.delay = barrageLifetime;
	}

	void OnDestroy() {
		if (parentController != null)
			parentController.OnWaveEnd -= OnWaveEnd;

		if (barrageSpawner != null)
			GameObject.Destroy(barrageSpawner);
	}

	protected void OnWaveEnd(int waveNum)
	{
		GameObject.Destroy(this.gameObject);
	}
}
