/*
 * Two sequencer events. One plays another sequencer only when the characters in the level match
 * its required list, optionally from the start and at a given playback rate. The other moves the
 * target to a fixed position or to another transform's position, on chosen axes and in world or
 * local space. It puts the target back at its recorded world position when the event stops or is
 * undone.
 */
using WellFired;
using System;
using UnityEngine;

[USequencerEvent("Sequence/Play sequence (complex)"), USequencerFriendlyName("Play sequence (complex)")]
public class PlaySequenceEvent : USEventBase
{
	public USSequencer sequence;	
	public bool restartSequencer;
	public PlayerCharacter[] requiredCharacters;
	public float playbackRate = 1;
	public bool matchToWulverCharacters = true;

	public override void FireEvent()
	{
		if (!sequence)
		{
			Debug.LogWarning("No sequence for USPlaySequenceEvent : " + name, this);
			return;
		}
	
		// only plays if required characters are in game
		if (LevelController.Instance != null)
		{
			// check sequence requirements are met
			bool canPlay = true;
			// count tallies the non-null player slots and must equal the number of required
			// characters. With A and B required, a lone player A passes the membership test but
			// fails the count.
			int count = 0;
			for (int j = 0; j < LevelController.Instance.players.Length; j++)
			{
				if (LevelController.Instance.players[j] != null)
				{
					++count;
					bool found = false;
					for (int i = 0; i < requiredCharacters.Length; i++)
					{
						// With matchToWulverCharacters set, a player also matches when
						// GlobalUtils.GetNormalCharacter maps its type to the required entry.
						if (LevelController.Instance.players[j].playerCharacterType == requiredCharacters[i] || (matchToWulverCharacters &&
						    GlobalUtils.GetNormalCharacter(LevelController.Instance.players[j].playerCharacterType) == requiredCharacters[i]))
						{
							found = true;
							break;
						}
					}
					
					if (!found)
					{
						canPlay = false;
						break;
					}
				}
			}
			
			if (canPlay && count == requiredCharacters.Length)
			{
				USSequencer scen = sequence;
				if (!restartSequencer)
				{
					scen.Play();
				}
				else
				{
					// Resetting RunningTime before Play starts the sequencer from its beginning
					// instead of from where it stopped.
					scen.RunningTime = 0;
					scen.Play();
				}
				scen.PlaybackRate = playbackRate;
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
}

[USequencerEvent("Object/Move To"), USequencerFriendlyName("Move To")]
public class MoveToSequenceEvent : PlayerTargetSequenceEvent
{
	public bool useTarget;
	public Transform targetObj;

	public bool useLocalPosition;
	public Vector3 targetPosition = Vector3.zero;

	public bool changeX = true;
	public bool changeY = true;
	public bool changeZ = true;

	private Vector3 origPosition = Vector3.zero;

	public override void FireEvent()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			// The world position is stored on every fire, including in local mode, and UndoEvent
			// restores it.
			origPosition = target.transform.position;
			Vector3 destination = useTarget ? targetObj.position : targetPosition;
			// Axes with their change flag off keep their value in the space written to.
			if (useLocalPosition)
			{
				target.transform.localPosition = new Vector3(changeX ? destination.x : target.transform.localPosition.x,
				                                             changeY ? destination.y : target.transform.localPosition.y,
				                                             changeZ ? destination.z : target.transform.localPosition.z);
			}
			else 
			{
				target.transform.position = new Vector3(changeX ? destination.x : origPosition.x, 
				                                        changeY ? destination.y : origPosition.y, 
				                                        changeZ ? destination.z : origPosition.z);
			}
		}
	}



	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
		// Stopping reverts the move, so the target stays at the destination only while the event
		// runs.
		UndoEvent();
	}

	public override void UndoEvent()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			target.transform.position = origPosition;
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(useTarget && targetObj != null ? targetObj.position : targetPosition, 0.5f);
	}
}
