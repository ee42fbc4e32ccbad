// J23 and J24: a level trigger whose handler plays a uSequencer or Flux sequence, and the sequence's event changing the level.
using System.Reflection;
using DarkTonic.MasterAudio;
using Flux;
using Game.Tests.JobsPlay;
using Game.Tests.JobsWorld;
using UnityEngine;
using UnityEngine.StandIn;
using WellFired;
using Xunit;

/// <summary>
/// Each test builds its sequence and scene objects in code and advances frames through PlayerLoop;
/// since xUnit makes a new instance per test and calls Dispose after it, the constructor and
/// Dispose reset the static state that would otherwise carry from one test into the next.
/// </summary>
public class SequenceJobTests : System.IDisposable
{
	public SequenceJobTests()
	{
		// Resetting the loop first discards objects and frames left by an earlier test, so the
		// frame counts below start from zero.
		PlayerLoop.Reset();
		GameStatics.ClearAIBlackboard();
	}

	// A level controller woken here starts a campaign session.
	public void Dispose()
	{
		// Clearing the session keeps it away from later tests that expect gameSession to be null
		// until their own menu code sets it.
		GlobalVariables.gameSession = null;
	}

	// The handler subscribes to its trigger in Awake, so, as in a scene, the trigger is set before it wakes.
	static T Handler<T>(TriggerBase trigger) where T : TriggerHandler
	{
		GameObject go = new GameObject(typeof(T).Name);
		// Starting inactive holds back Awake; callers fill the sequence and character lists and
		// then call SetActive(true), which runs Awake with everything set.
		go.SetActive(false);
		T handler = go.AddComponent<T>();
		handler.trigger = trigger;
		return handler;
	}

	/// <summary>
	/// The asserts bracket the event's time: a gate still active after 30 frames fails any event
	/// fired at once on play, and the 60-frame limit fails an event that never fires.
	/// </summary>
	[Fact]
	public void J23_TriggeredPlayuSequenceOpensTheGateAtTheEventsTime()
	{
		GameObject gate = new GameObject("Gate");
		USSequencer sequencer = new GameObject("OpenGate").AddComponent<USSequencer>();
		// A 2-second sequence leaves it still running when the event fires at 1 second.
		sequencer.Duration = 2f;
		GameObject timeline = new GameObject("Timeline");
		timeline.transform.parent = sequencer.transform;
		// Unlike the other sequences in this class, the event sits under a timeline container
		// child rather than directly under the sequencer.
		timeline.AddComponent<USTimelineContainer>();
		GameObject eventObject = new GameObject("Open");
		eventObject.transform.parent = timeline.transform;
		SetObjectActiveSequenceEvent open = eventObject.AddComponent<SetObjectActiveSequenceEvent>();
		open.targetType = PlayerTargetSequenceEvent.TargetType.Reference;
		open.referenceObj = gate;
		// With active false the event deactivates the reference object, so "opening" the gate
		// means switching it off.
		open.active = false;
		open.FireTime = 1f;
		TriggerBase trigger = new GameObject("Zone").AddComponent<TriggerBase>();
		PlayuSequence play = Handler<PlayuSequence>(trigger);
		play.autoPlaySequences = new[] { sequencer };
		// Empty lists here; the trigger is later fired with no activator at all, and the sequence
		// is still expected to start.
		play.requiredCharacters = new PlayerCharacter[0];
		play.excludedCharacters = new PlayerCharacter[0];
		play.gameObject.SetActive(true);

		// One frame with the handler awake, and the sequence must still be idle until the trigger
		// fires.
		PlayerLoop.Step();
		Assert.False(sequencer.IsPlaying);
		trigger.ForceTrigger(null);
		Assert.True(sequencer.IsPlaying);
		PlayerLoop.RunFrames(30);
		Assert.True(gate.activeSelf);
		Assert.True(PlayerLoop.RunUntil(() => !gate.activeSelf, 60));
	}

	// With destroyStrongWeapon off, "Destroy Weapons" takes the hero's weapon in hand and leaves the holstered one.
	[Fact]
	public void J23_DestroyWeaponsCanLeaveTheStrongWeapon()
	{
		HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
		PlayerLoop.RunFrames(2);
		Weapon sword = new GameObject("Sword").AddComponent<Weapon>();
		sword.attackType = Weapon.AttackType.OneHanded;
		Weapon axe = new GameObject("Axe").AddComponent<Weapon>();
		axe.attackType = Weapon.AttackType.Heavy;
		// The second pickup ends up in hand: the asserts expect the axe destroyed and the sword
		// kept as HeldStrongWeapon.
		hero.ForcePickup(sword, false, false);
		hero.ForcePickup(axe, false, false);
		USSequencer sequencer = new GameObject("Disarm").AddComponent<USSequencer>();
		sequencer.Duration = 1f;
		GameObject eventObject = new GameObject("Destroy");
		eventObject.transform.parent = sequencer.transform;
		DestroyWeaponsSequenceEvent destroy = eventObject.AddComponent<DestroyWeaponsSequenceEvent>();
		destroy.destroyStrongWeapon = false;

		sequencer.Play();
		PlayerLoop.RunFrames(5);

		// Unity's overloaded == treats a destroyed object as null, so this checks that the axe was
		// destroyed, not that a reference was cleared.
		Assert.True(axe == null);
		Assert.Same(sword, hero.HeldStrongWeapon);
	}

	// A one-second uSequencer holding one event, aimed at target.
	static T OneEvent<T>(GameObject target) where T : PlayerTargetSequenceEvent
	{
		USSequencer sequencer = new GameObject("Sequence").AddComponent<USSequencer>();
		sequencer.Duration = 1f;
		// FireTime is left at its default; callers set only the fields of the event itself.
		GameObject eventObject = new GameObject(typeof(T).Name);
		eventObject.transform.parent = sequencer.transform;
		T e = eventObject.AddComponent<T>();
		e.targetType = PlayerTargetSequenceEvent.TargetType.Reference;
		e.referenceObj = target;
		return e;
	}

	// "Move To" in local space keeps a parented target's local value on the axes it leaves.
	[Fact]
	public void J23_MoveToInLocalSpaceKeepsTheAxesItLeavesInPlace()
	{
		Transform cart = new GameObject("Cart").transform;
		cart.position = new Vector3(10f, 5f, 0f);
		GameObject rider = new GameObject("Rider");
		rider.transform.SetParent(cart, false);
		rider.transform.localPosition = new Vector3(0f, 1f, 0f);
		// Cart at (10,5,0) and rider at local (0,1,0): only x changes, to 2, so the local position
		// becomes (2,1,0), which in world space is (12,6,0).
		MoveToSequenceEvent move = OneEvent<MoveToSequenceEvent>(rider);
		move.useLocalPosition = true;
		move.targetPosition = new Vector3(2f, 0f, 0f);
		// The chained assignment clears both flags, so only x may move.
		move.changeY = move.changeZ = false;

		move.transform.parent.GetComponent<USSequencer>().Play();
		PlayerLoop.RunFrames(5);

		Assert.Equal(new Vector3(2f, 1f, 0f), rider.transform.localPosition);
	}

	// "Call Wolves" plays the hero's summon sound at the hero as it ends.
	[Fact]
	public void J23_CallWolvesPlaysTheSummonSoundAtTheHero()
	{
		new GameObject("MasterAudio").AddComponent<MasterAudio>();
		Levels.MakeCameraSystem();
		SceneBuilder.Add<LevelController>("LevelController");
		HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
		hero.summonWolvesSoundGroupName = "Howl";
		CallWolvesSequenceEvent call = OneEvent<CallWolvesSequenceEvent>(hero.gameObject);
		// The event ends at 0.5 seconds, inside the one-second sequence, and the 40 frames below
		// give it time to reach its end.
		call.Duration = 0.5f;
		// Turning the slowdown off leaves the sound as the only effect to check.
		call.slowAnimationOnEnd = false;

		call.transform.parent.GetComponent<USSequencer>().Play();
		PlayerLoop.RunFrames(40);

		// Passing the hero's transform narrows the check to the group played at the hero, not just
		// anywhere.
		Assert.True(MasterAudio.IsSoundGroupPlaying("Howl", hero.transform));
	}

	// "Set Follow Targets to Players" makes the cameras follow the players in place of what they followed.
	[Fact]
	public void J24_FluxSetFollowTargetsToPlayersPointsTheCamerasAtThePlayers()
	{
		LockedCameraFollow follow = Levels.MakeCameraSystem().CameraFollows[0];
		// The Gate is the target the event must replace; Assert.Single below proves it was
		// removed, not just joined by the player.
		follow.AddFollowObject(new GameObject("Gate").transform);
		GameObject player = new GameObject("Player");
		AIBlackboard.Instance.AddPlayer(player);
		FSequence sequence = new GameObject("Flux").AddComponent<FSequence>();
		sequence.FrameRate = 60;
		sequence.Length = 60;
		GameObject eventObject = new GameObject("FollowPlayers");
		eventObject.transform.parent = sequence.transform;
		CameraFollowTargetPlayersFluxEvent toPlayers = eventObject.AddComponent<CameraFollowTargetPlayersFluxEvent>();
		// Frames 10 to 11 of a 60-frame sequence at 60 fps; the 20 loop frames that follow run
		// past the event's end.
		toPlayers.Start = 10;
		toPlayers.End = 11;

		sequence.Play();
		PlayerLoop.RunFrames(20);

		Assert.Same(player.transform, Assert.Single(follow._FollowObjects));
	}

	/// <summary>
	/// The off event runs at frames 30 to 31, so after 20 loop frames the light is still on and
	/// after 40 it is off.
	/// </summary>
	[Fact]
	public void J24_TriggeredPlayFluxSwitchesTheComponentAndStopFluxStopsTheSequence()
	{
		Behaviour light = new GameObject("Torch").AddComponent<MainMenuLightningFlash>();
		FSequence sequence = new GameObject("Flux").AddComponent<FSequence>();
		sequence.FrameRate = 60;
		sequence.Length = 300;
		GameObject eventObject = new GameObject("Off");
		eventObject.transform.parent = sequence.transform;
		SetComponentActiveFluxEvent off = eventObject.AddComponent<SetComponentActiveFluxEvent>();
		off.Start = 30;
		off.End = 31;
		// Scene references set in the editor.
		typeof(SetComponentActiveFluxEvent).GetField("_behavior", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(off, light);
		typeof(SetComponentActiveFluxEvent).GetField("_enable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(off, false);
		TriggerBase startZone = new GameObject("StartZone").AddComponent<TriggerBase>();
		PlayFlux play = Handler<PlayFlux>(startZone);
		play.autoPlaySequences = new[] { sequence };
		play.requiredCharacters = new PlayerCharacter[0];
		play.excludedCharacters = new PlayerCharacter[0];
		play.gameObject.SetActive(true);
		TriggerBase stopZone = new GameObject("StopZone").AddComponent<TriggerBase>();
		StopFlux stop = Handler<StopFlux>(stopZone);
		stop.autoStopSequences = new[] { sequence };
		stop.requiredCharacters = new PlayerCharacter[0];
		stop.excludedCharacters = new PlayerCharacter[0];
		stop.gameObject.SetActive(true);

		startZone.ForceTrigger(null);
		Assert.True(sequence.IsPlaying);
		PlayerLoop.RunFrames(20);
		Assert.True(light.enabled);
		PlayerLoop.RunFrames(20);
		Assert.False(light.enabled);

		// Stopping resets the sequence as well as halting it: CurrentFrame goes back to -1.
		stopZone.ForceTrigger(null);
		Assert.False(sequence.IsPlaying);
		Assert.Equal(-1, sequence.CurrentFrame);
	}
}
