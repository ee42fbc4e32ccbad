/*
 * Stages a boss introduction for one wave. As with the other wave events, NotifyEventStart creates
 * a separate object with a copy of the settings and the controller. About 0.1 seconds in, Start
 * finds the first spawned enemy of bossType. If it finds one, it starts a loop that holds every
 * enemy in place each frame and stops allies from moving, plays the intro dialog, and waits for
 * the dialog's run time. After another 0.5 seconds the hold loop is stopped. Wave end destroys the
 * object.
 */
#region using

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class BossWaveCustomEvent : WaveCustomEvent {
	public EnemyType bossType;
	
	public string bossIntroDialog = string.Empty;
	
	[HideInInspector]
	public WaveSpawnController parentController;
	
	bool bossFound = false;
	
	public override void NotifyEventStart(WaveSpawnController controller)
	{
		GameObject go = new GameObject("BossWaveCustomEvent");
		BossWaveCustomEvent bwe = go.AddComponent<BossWaveCustomEvent>();
		bwe.bossType = bossType;
		bwe.bossIntroDialog = bossIntroDialog;
			
		bwe.parentController = controller;
	}
	
	
	public override bool IsValid(WaveSpawnController controller)
	{
		// Always valid, so only its wave range and priority limit how often it is picked.
		return true;
	}

	IEnumerator Start() {
		if (parentController == null)
			yield break;
		parentController.OnWaveEnd += OnWaveEnd;
		// The short wait lets the wave's enemies appear in Spawned before the search.
		yield return new WaitForSeconds(0.1f);
		
		EnemyBrain selectedBrain = null;
		for (int i = 0; i < parentController.Spawned.Count; ++i)
		{	
			EnemyBrain eb = parentController.Spawned[i].GetComponent<EnemyBrain>();
			if (eb != null)
			{
				if (eb.enemyType == bossType && selectedBrain == null)
				{
					selectedBrain = eb;
					break;
				}
			}
		}

		Coroutine subRoutine = null;
		if (selectedBrain != null)
		{
			subRoutine = StartCoroutine(StopMovement());
			// Let a bit of time elapse
			yield return new WaitForSeconds(1f);
			
			SceneManagerResource<DialogSystem>.Instance.PlayDialog(bossIntroDialog);
			// The wait lasts the dialog's run time plus 0.05 seconds, so the hold lasts through
			// the whole line.
			float runTime = SceneManagerResource<DialogSystem>.Instance.CurrentDialogRunTime;
			yield return new WaitForSeconds(runTime + 0.05f);
		}

		yield return new WaitForSeconds(0.5f * 1.0f);
		StopCoroutine(subRoutine);
		yield break;
	}

	void OnDestroy() {
		if (parentController != null)
			parentController.OnWaveEnd -= OnWaveEnd;
	}

	protected void OnWaveEnd(int waveNum)
	{
		GameObject.Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Each frame, every enemy gets a new 0.5 second stop and stun, so they stay frozen only while
	/// this loop runs. Idle is replayed only when it is not already playing, so the animation is
	/// not restarted every frame.
	/// </summary>
	protected IEnumerator StopMovement() {
		
		yield return null;
		for (;;)
		{
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
			{
				AIBlackboard.Instance.Enemies[i].StopMoving(0.5f);
				AIBlackboard.Instance.Enemies[i].Stun(0.5f);
				if (!AIBlackboard.Instance.Enemies[i].enemyAnimation.IsPlaying(AIBlackboard.Instance.Enemies[i].enemyAnimation.idleAnimName))
				AIBlackboard.Instance.Enemies[i].enemyAnimation.PlayOnce(AIBlackboard.Instance.Enemies[i].enemyAnimation.idleAnimName);
			}
			for (int i = 0; i < AIBlackboard.Instance.Allies.Count; ++i)
			{
				EnemyBrain ab = AIBlackboard.Instance.Allies[i].GetComponent<EnemyBrain>();
				if (ab != null)
				{
					ab.StopMoving(0.5f);
				}
			}
			yield return null;
		}
	}
}
