using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[WellFired.USequencerEvent("Gameplay/Spawn All Players")]
[WellFired.USequencerFriendlyName("Spawn All Players")]
public class SpawnAllPlayersSequenceEvent : WellFired.USEventBase
{
	public bool matchToCinematicTargets = false;
	public bool onlySpawnNewPlayers = false;

	/// <summary>
	/// Turn on to always turn on camera follow, regardless of matchToCinematicTargets setting
	/// </summary>
	public bool autoSetCameraFollow = true;
	/// <summary>
	/// If true, player position is snapped to match any set cinematic target, else tweened quickly to position
	/// </summary>
	public bool snapToTargets = true;

	public bool forceSpawn = true;

	/// <summary>
	/// Turn off to leave cinematic actors visible after event
	/// </summary>
	public bool disableCinematicTargets = true;

	/// <summary>
	/// If set to True, use the Wulver targets if the current player types are Wulvers.
	/// </summary>
	public bool mimicWulverPlayers = true;

	public SkeletonAnimation caradocTarget = null;
	public SkeletonAnimation brennusTarget = null;
	public SkeletonAnimation guinTarget = null;

	public override void FireEvent()
	{
		if (Application.isPlaying && LevelController.Instance != null)
		{
			// With onlySpawnNewPlayers set, spawning happens only when the blackboard holds no
			// players yet, so a repeat firing leaves existing heroes alone.
			if (false == onlySpawnNewPlayers || AIBlackboard.Instance.Players.Count == 0)
			{
				LevelController.Instance.SpawnAllPlayers(autoSetCameraFollow, snapToTargets, forceSpawn);

				if (matchToCinematicTargets)
				{
					for (int i = 0; i < LevelController.Instance.players.Length; i++)
					{
						if (LevelController.Instance.players[i] != null)
						{
							SkeletonAnimation anim = null;							
							var hero = LevelController.Instance.players[i];

							if (hero.playerCharacterType == PlayerCharacter.Caradoc)
							{
								anim = caradocTarget;
							}
							else if (hero.playerCharacterType == PlayerCharacter.Brennus)
							{
								anim = brennusTarget;
							}
							else if (hero.playerCharacterType == PlayerCharacter.Guinevere)
							{
								anim = guinTarget;
							}

							// if anim has not been set, and this is a wulver	
							// and we want to mimic the player type
							if (mimicWulverPlayers && anim == null)
							{
								// set the cinematic target to the *underlaying* hero
								if (hero.playerCharacterType == PlayerCharacter.WulverCaradoc)
								{
									anim = caradocTarget;
								}
								else if (hero.playerCharacterType == PlayerCharacter.WulverBrennus)
								{
									anim = brennusTarget;
								}
								else if (hero.playerCharacterType == PlayerCharacter.WulverGuinevere)
								{
									anim = guinTarget;
								}
							}

							if (anim != null)
							{
								hero.transform.position = anim.transform.position;
								if (anim.transform.right.x > 0f)
								{
									hero.characterController.directionChecker.ForceDirection(1);
								}
								else
								{
									hero.characterController.directionChecker.ForceDirection(-1);
								}

								hero.heroAnimation.ForceLooped();

								var heroTrack = hero.heroAnimation.spineAnimation.state.GetCurrent(0);
								var cinematicTargetTrack = anim.state.GetCurrent(0);

								// Animation time is copied only when both track 0 entries exist
								// and play the same animation name; otherwise the hero keeps its
								// own time.
								if (heroTrack != null && cinematicTargetTrack != null && heroTrack.Animation.Name == cinematicTargetTrack.Animation.Name)
								{
									heroTrack.Time = cinematicTargetTrack.Time;
									Debug.Log("Syncing hero animation to " + cinematicTargetTrack.Time);
								}
								else
								{
									Debug.Log("Cannot sync unmatched animations");
								}
								
								if (disableCinematicTargets)
								{

									StartCoroutine(DelayedDeactivateObject(anim.gameObject));
								}
							}
							else
							{
								Debug.LogError("No cinematic target set for " + hero.playerCharacterType);
							}
						}
					}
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

	// if we don't wait a frame, object is disabled before we spawn the respective players!
	IEnumerator DelayedDeactivateObject(GameObject obj)
	{
		yield return null;
		obj.SetActive(false);
	}
}
