/*
 * Runs the hero's one-time setup as a coroutine that spreads its work over several frames. It can
 * drop the hero onto the floor before enabling the character controller. It then caches the
 * playback lengths of several Spine animations, finds the grapple hand bone and builds two slot
 * lists from the weapon-held slot settings. Last, it loads this character's utterance definition
 * asynchronously and registers the hero with the vibration manager under its input player number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using tk2dRuntime.TileMap;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

/// <summary>
/// Brain script for controlling the hero game unit.
/// </summary>
public partial class HeroBrain : MonoBehaviour
{
	public enum AttackPhase
	{
		None,
		Warmup,
		Attack,
		Attack2,
		FollowThrough1,
		FollowThrough2,
		Recovery,
		RecoverySpecial,
		LastAttackPhase,
	}

	public enum CameraRestriction
	{
		Left,
		Right,
		Both,
		Off,
	}

	public enum ControlState
	{
		Normal,
		Tweening,
		Floored,
		Kneeling,
		Grappling,
		Dying,
		Dead,
		Blocking,
		Slamming,
		ForceMoving,
		RageJumping,
		Tweening2,
		Interacting,
		MoveInteracting,
		GrapplingGround,
		GrappleThrowing,
		GrappleSlamming,
		PowerAttacking,
		PowerCharging,
		Finishing,
		EmergencyCharging,
		EmergencyAttacking,
		StrongSlamming,
		Cutscene,
	}

	public enum SwingDirection
	{
		Up,
		Down,
		Default,
	}

	/// <summary>
	/// This must be driven by StartCoroutine. Each yield hands control back for a frame, so the
	/// fields it fills are not ready until the coroutine has run to its end.
	/// </summary>
	public IEnumerator DoSetup()
	{
		if (placeInWorld)
		{
			yield return null;
			float floorHeight = LevelUtils.GetFloorHeight(transform.position, 5f, "Default");
			Vector3 newPosition = transform.position;
			// Places the hero one unit above the floor height returned for its current position.
			newPosition.y = floorHeight + 1f;
			transform.position = newPosition;
			yield return null;
			// The controller is switched on only after the new position is set and another frame
			// has passed, so it starts from the adjusted height.
			characterController.enabled = true;
		}

		if (!string.IsNullOrEmpty(knockedDownAnimName))
		{
			Spine.Animation knockedDownAnim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(knockedDownAnimName);
			if (knockedDownAnim != null)
			{
				// Clip lengths are stored as seconds of play at the current speed factor: a 1.2
				// second clip with AnimSpeedFactor 1.5 gives 0.8. An empty name, or one not found
				// in the skeleton, leaves the previous value unchanged.
				knockDownClipLength = knockedDownAnim.Duration / heroAnimation.AnimSpeedFactor;
			}
		}

		if (!string.IsNullOrEmpty(deathAnimName))
		{
			Spine.Animation deathAnim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(deathAnimName);
			if (deathAnim != null)
			{
				deathClipLength = deathAnim.Duration / heroAnimation.AnimSpeedFactor;
			}
		}

		if (!string.IsNullOrEmpty(grappleThrowAnimName))
		{
			Spine.Animation throwAnim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(grappleThrowAnimName);
			if (throwAnim != null)
			{
				throwClipLength = throwAnim.Duration / heroAnimation.AnimSpeedFactor;
			}
		}

		if (!string.IsNullOrEmpty(heroAnimation.landedAnimName))
		{
			Spine.Animation landAnim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(heroAnimation.landedAnimName);
			if (landAnim != null)
			{
				landClipLength = landAnim.Duration / heroAnimation.AnimSpeedFactor;
			}
		}

		if (!string.IsNullOrEmpty(grappleHandBoneName))
		{
			handBone = heroAnimation.spineAnimation.skeleton.FindBone(grappleHandBoneName);
		}

		int playerCount = LevelController.Instance.PlayerCount;
		AchievementManager.GetInstance(userProfile).Load();
		yield return null;

		// Both lists are cleared first so running setup again does not duplicate entries. An entry
		// whose bone is not found adds nothing. With allSlots, every slot attached to that bone is
		// added; otherwise only slots whose name appears in slotNames are added, and a name listed
		// twice adds its slot twice.
		slotsEnabled.Clear();
		if (weaponHeldSlotsEnabled != null && weaponHeldSlotsEnabled.Length > 0)
		{
			for (int index = 0; index < weaponHeldSlotsEnabled.Length; index++)
			{
				Bone foundBone = heroAnimation.spineAnimation.skeleton.FindBone(weaponHeldSlotsEnabled[index].boneName);
				if (foundBone != null)
				{
					Slot[] slots = heroAnimation.spineAnimation.skeleton.Slots.Items;
					if (weaponHeldSlotsEnabled[index].allSlots)
					{
						for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
						{
							if (slots[slotIndex].Bone == foundBone)
							{
								slotsEnabled.Add(slots[slotIndex]);
							}
						}
					}
					else
					{
						for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
						{
							if (slots[slotIndex].Bone == foundBone)
							{
								for (int nameIndex = 0; nameIndex < weaponHeldSlotsEnabled[index].slotNames.Length; nameIndex++)
								{
									if (slots[slotIndex].Data.Name == weaponHeldSlotsEnabled[index].slotNames[nameIndex])
									{
										slotsEnabled.Add(slots[slotIndex]);
									}
								}
							}
						}
					}
				}
			}
		}

		// Filled by the same rules as slotsEnabled, but from weaponHeldSlotsDisabled.
		slotsDisabled.Clear();
		if (weaponHeldSlotsDisabled != null && weaponHeldSlotsDisabled.Length > 0)
		{
			for (int index = 0; index < weaponHeldSlotsDisabled.Length; index++)
			{
				Bone foundBone = heroAnimation.spineAnimation.skeleton.FindBone(weaponHeldSlotsDisabled[index].boneName);
				if (foundBone != null)
				{
					Slot[] slots = heroAnimation.spineAnimation.skeleton.Slots.Items;
					if (weaponHeldSlotsDisabled[index].allSlots)
					{
						for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
						{
							if (slots[slotIndex].Bone == foundBone)
							{
								slotsDisabled.Add(slots[slotIndex]);
							}
						}
					}
					else
					{
						for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
						{
							if (slots[slotIndex].Bone == foundBone)
							{
								for (int nameIndex = 0; nameIndex < weaponHeldSlotsDisabled[index].slotNames.Length; nameIndex++)
								{
									if (slots[slotIndex].Data.Name == weaponHeldSlotsDisabled[index].slotNames[nameIndex])
									{
										slotsDisabled.Add(slots[slotIndex]);
									}
								}
							}
						}
					}
				}
			}
		}

		// The asset is looked up under "Utterances/" followed by the character type name. The
		// coroutine yields every frame until loading finishes, then hands the asset to the
		// utterance controller keyed by that same name.
		ResourceRequest utteranceResource = Resources.LoadAsync<UtteranceSource>("Utterances/" + playerCharacterType);
		if (utteranceResource != null)
		{
			while (!utteranceResource.isDone)
			{
				yield return null;
			}

			UtteranceController.Instance.LoadDefinition(playerCharacterType.ToString(), utteranceResource.asset as UtteranceSource);
			// The first idle utterance delay is drawn between 8 and 20 seconds.
			idleUtteranceTime = UnityEngine.Random.Range(8f, 20f);
		}

		VibrationManager.Instance.RegisterHeroBrain(characterInput.Sensor.playerNum, this);
	}
}
