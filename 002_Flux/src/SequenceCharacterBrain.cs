using UnityEngine;
using System.Collections;

/// <summary>
/// Moves NPC from one waypoint to the next, moving to the waypoint with a "move" type and
/// then performing the action corresponding to "animation", "sequence", or "despawn". An
/// immediate "move" followed by an immediate "sequence" allows for moving away before despawning,
/// but still despawning when the sequence is finished.
/// </summary>
public class SequenceCharacterBrain : BackgroundCharacterBrain
{
	[System.Serializable]
	public class SequenceWaypoint
	{
		public WaypointType waypointType = WaypointType.Move;
		public Transform rootPt = null;
        public Flux.FSequence sequence = null;
		public string animName = string.Empty;
	}

	public enum WaypointType
	{
		Move,
		Animation,
		Sequence,
		Despawn
	}

	public float startDelay = 0.0f;
	public bool loop = false;
	public SequenceWaypoint[] waypoints;
	public float waypointRadius = 1.0f;
	/// <summary>
	/// -1 until Start places the character on the first waypoint.
	/// </summary>
	private int currentWaypoint = -1;

	private IEnumerator Start()
	{
		currentIdleAnimName = string.Empty;
		currentState = BrainState.Idle;
        idleAnimationTime = Random.Range(0, idleAnimationCooldown);

        if (startDelay > 0f)
        {
            yield return new WaitForSeconds(startDelay);
        }

		if(waypoints != null && waypoints.Length > 0)
		{
			if (navAgent != null && navAgent.enabled)
			{
				// Each waypoint needs a rootPt; these lines dereference it without a check.
				navAgent.Warp(waypoints[0].rootPt.position);
			}
			else
			{
				myTransform.position = waypoints[0].rootPt.position;
			}

			currentWaypoint = 0;
			OnMoveComplete();
		}
	}

	protected override void Update()
	{
		base.Update();

		if (currentState == BrainState.Custom)
		{
			// Past the end the character falls back to idle.
			if (currentWaypoint < waypoints.Length)
			{
				if(waypoints[currentWaypoint].waypointType == WaypointType.Animation)
				{
					if (string.IsNullOrEmpty(waypoints[currentWaypoint].animName) || !animController.IsPlaying(waypoints[currentWaypoint].animName))
					{
						// Animation done, move on
						MoveToNextWaypoint();
					}
				}
				else if(waypoints[currentWaypoint].waypointType == WaypointType.Sequence)
				{
					if(waypoints[currentWaypoint].sequence == null || waypoints[currentWaypoint].sequence.IsFinished)
					{
						// Sequence done, move on
						MoveToNextWaypoint();
					}
				}
			}
            else
            {
				currentIdleAnimName = string.Empty;
                currentState = BrainState.Idle;
                idleAnimationTime = Random.Range(0, idleAnimationCooldown);
            }
		}

		if(stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = currentState + " - Speed: " + Speed.ToString("N2") + " Velocity: " + lastVel;
		}
	}

	protected override void OnMoveComplete()
	{
		base.OnMoveComplete();

		if (currentWaypoint < waypoints.Length)
		{
			// The last Move waypoint falls through to the loop branch, or stops if loop is off.
			if (waypoints[currentWaypoint].waypointType == WaypointType.Move && currentWaypoint < (waypoints.Length - 1))
			{
				// Another waypoint to go to!
				MoveToNextWaypoint();
			}
			else if (waypoints[currentWaypoint].waypointType == WaypointType.Animation)
			{
				if(!string.IsNullOrEmpty(waypoints[currentWaypoint].animName))
				{
					// Play animation until it finishes
					animController.PlayOnce(waypoints[currentWaypoint].animName);
				}

				currentState = BrainState.Custom;
			}
			else if (waypoints[currentWaypoint].waypointType == WaypointType.Sequence)
			{
				if(waypoints[currentWaypoint].sequence != null)
				{
					// Stop first, then play to ensure proper initialization
					waypoints[currentWaypoint].sequence.Stop(true);
					waypoints[currentWaypoint].sequence.Play();
				}
				
				currentState = BrainState.Custom;
			}
			else if (waypoints[currentWaypoint].waypointType == WaypointType.Despawn)
			{
				// See ya!
				GameObject.Destroy(gameObject);
			}
			else if (loop)
			{
				// Go back to front!
				if (navAgent != null && navAgent.enabled)
				{
					navAgent.Warp(waypoints[0].rootPt.position);
				}
				else
				{
					myTransform.position = waypoints[0].rootPt.position;
				}

				currentWaypoint = 0;

				// The first waypoint is re-run one frame later (1/30 s) instead of immediately, to
				// avoid recursing inside this call.
				Invoke("OnMoveComplete", 1.0f / 30.0f);
			}
		}
	}

	protected void MoveToNextWaypoint()
	{
		currentWaypoint++;

		if(loop && currentWaypoint >= waypoints.Length)
		{
			// Start over for looping wait lines
			currentWaypoint = 0;
		}

		GotoWaypoint(currentWaypoint);
	}

	protected void GotoWaypoint(int index)
	{
		if (waypoints != null && index >= 0 && index < waypoints.Length)
		{
			currentWaypoint = index;

			// Move to the current waypoint (with a little randomness in the XZ plane)
			Vector3 destination = waypoints[currentWaypoint].rootPt.position + Quaternion.Euler(0, Random.Range(0.0f, 180.0f), 0) * Vector3.forward * waypointRadius;
            this.MoveTo(destination, false);
		}
	}

	protected override void OnDrawGizmosSelected()
	{
		if (waypoints != null)
		{
			for (int i = 0; i < waypoints.Length; ++i)
			{
				if (waypoints[i].rootPt != null)
				{
					Gizmos.color = Color.white;
					Gizmos.DrawWireSphere(waypoints[i].rootPt.position, 0.5f);
					Gizmos.color = Color.red;
					Gizmos.DrawWireSphere(waypoints[i].rootPt.position, waypointRadius);
				}
			}
		}
	}
}
