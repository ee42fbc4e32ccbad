/*
 * An enemy AI that keeps the unit running toward the point stored in targetDest. Start rolls its
 * random values and forces running. When showPrompt is set, it also adds a head prompt whose id
 * OnDestroy later uses to remove it. The SelectActions override steps through the Idle, Traveling
 * and Resting states. Whenever a move is needed, it calls MoveToward, which snaps targetDest onto
 * the nav mesh and sets that spot as the waypoint.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TribalCourierBrain : EnemyBrain
{
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting
	}


	public float restMinCountdown;

	public float restMaxCountdown;

	private TribalCourierBrain.SoldierState soldierState;

	private float restTime;

	private float travelUpdateTime;

	private float travelOffsetDist;

	private float throwTime;

	private float jumpTime;

	private float currentUpSpeed;

	private float circleTime;

	public bool showPrompt = true;

	public string promptMessage = "!";

	private string promptId = string.Empty;

	public Vector3 targetDest = Vector3.zero;

	protected override void Start()
	{
		this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
		this.travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		this.attackReactionTime = 100f;
		base.Start();
		this.isRunning = true;
		if (this.showPrompt)
		{
			this.promptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(base.gameObject, this.promptMessage, new Color(0.8125f, 0.0625f, 0.0625f, 1f));
		}
	}

	protected override void OnDestroy()
	{
		// Clearing promptId after destroying the prompt means a second pass skips the call. The
		// Exists check avoids using the manager when it is gone.
		if (!string.IsNullOrEmpty(this.promptId) && SingletonResource<PromptManager>.Exists)
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(this.promptId);
			this.promptId = string.Empty;
		}
		base.OnDestroy();
	}

	protected override void SelectActions()
	{
		this.isRunning = true;
		if (this.soldierState == TribalCourierBrain.SoldierState.Idle)
		{
			this.travelUpdateTime = 0f;
			this.MoveToward();
			this.soldierState = TribalCourierBrain.SoldierState.Traveling;
			if (this.currentActions.Count == 0)
			{
				this.currentAttackData = null;
			}
		}
		else if (this.soldierState == TribalCourierBrain.SoldierState.Traveling)
		{
			if (this.currentActions.Count == 0)
			{
				this.currentAttackData = null;
			}
			// Time adds up across calls, so once it passes 3 seconds (say 3.02) it resets to 0 and
			// MoveToward runs again, picking up any new targetDest.
			this.travelUpdateTime += TimeUtils.deltaTime;
			if (this.travelUpdateTime > 3f)
			{
				this.travelUpdateTime = 0f;
				this.MoveToward();
			}
		}
		else if (this.soldierState == TribalCourierBrain.SoldierState.Resting)
		{
			this.alwaysFaceTarget = false;
			if (this.currentActions.Count == 0)
			{
				this.currentAttackData = null;
			}
			// Only x and z are compared, so a height gap alone never ends Resting.
			float distanceX = Mathf.Abs(this.targetDest.x - base.transform.position.x);
			float distanceZ = Mathf.Abs(this.targetDest.z - base.transform.position.z);
			if (distanceX > this.destinationFudgeDistance || distanceZ > this.destinationFudgeDistance)
			{
				this.travelUpdateTime = 0f;
				this.MoveToward();
				this.soldierState = TribalCourierBrain.SoldierState.Traveling;
			}
		}
		if (this.stateLabel != null && this.stateLabelParent.activeSelf)
		{
			this.stateLabel.text = this.soldierState.ToString();
		}
	}

	protected void MoveToward()
	{
		Vector3 pos = Vector3.zero;
		// If no nav point lies within 3 units, no waypoint is set, yet the state still becomes
		// Traveling, so the 3-second retry tries again.
		if (NavUtils.GetNearestPosition(this.targetDest, 3f, int.MaxValue, out pos))
		{
			this.SetWaypoint(pos);
		}
		this.soldierState = TribalCourierBrain.SoldierState.Traveling;
	}
}
