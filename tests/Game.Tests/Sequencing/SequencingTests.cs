// Cutscene events played by their sequencers, and a tween run by a game script, on the stand-in clock.
using System.Reflection;
using Flux;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using WellFired;
using Xunit;

public class SequencingTests
{
	public SequencingTests()
	{
		PlayerLoop.Reset();
	}

	static T AddChild<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	[Fact]
	public void FluxTweenEventMovesItsOwnerToTheTargetAsTheSequencePlays()
	{
		Transform owner = new GameObject("Actor").transform;
		Transform target = new GameObject("Mark").transform;
		target.position = new Vector3(10f, 0f, 0f);
		FSequence sequence = new GameObject("Flux").AddComponent<FSequence>();
		sequence.FrameRate = 60;
		sequence.Length = 120;
		TweenToTargetFluxEvent walk = AddChild<TweenToTargetFluxEvent>(sequence.gameObject, "Walk");
		walk.Owner = owner;
		walk.Start = 0;
		walk.End = 60;
		// The target is a scene reference set in the editor.
		typeof(TweenToTargetFluxEvent).GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(walk, target);

		sequence.Play();
		PlayerLoop.RunFrames(30);
		Assert.InRange(owner.position.x, 4.4f, 5.6f);
		PlayerLoop.RunFrames(40);
		Assert.Equal(10f, owner.position.x);
		Assert.True(sequence.IsPlaying);
		PlayerLoop.RunFrames(60);
		Assert.True(sequence.IsFinished);
	}

	// The mover moves its obj (here another object) and leaves itself in place.
	[Fact]
	public void LeanTweenMoveReachesTheEndAndItsCallbackStartsTheNextPass()
	{
		GameObject mover = new GameObject("Mover");
		mover.SetActive(false);
		ObjTransformMoveRepeat repeat = mover.AddComponent<ObjTransformMoveRepeat>();
		repeat.obj = new GameObject("Cloud");
		repeat.obj.transform.localPosition = new Vector3(10f, 0f, 0f);
		repeat.spawnPoint = 10f;
		repeat.endPoint = 0f;
		repeat.speed = 10f;
		mover.SetActive(true);

		PlayerLoop.RunFrames(31);
		Assert.InRange(repeat.obj.transform.localPosition.x, 4.4f, 5.6f);
		PlayerLoop.RunFrames(32);
		// At x = 0 the completion callback put it back at the spawn point and set off again.
		Assert.InRange(repeat.obj.transform.localPosition.x, 9f, 10f);
		Assert.Equal(0f, mover.transform.localPosition.x);
	}

	// "Player Spine Track Mix" mixes and clears the track of the target it is set to (a reference
	// whose skeleton sits on a child and plays a base track, as a hero's does), not of the
	// timeline's own object.
	[Fact]
	public void SpineTrackMixActsOnTheChosenTarget()
	{
		GameObject hero = new GameObject("Hero");
		SkeletonAnimation skeleton = AddChild<SkeletonAnimation>(hero, "Animated");
		skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		skeleton.Reset();
		skeleton.state.SetAnimation(0, "Idle", true);
		Spine.TrackEntry point = skeleton.state.SetAnimation(1, "Point", true);
		USSequencer sequencer = new GameObject("Sequence").AddComponent<USSequencer>();
		sequencer.Duration = 2f;
		USTimelineContainer timeline = AddChild<USTimelineContainer>(sequencer.gameObject, "Timeline");
		timeline.AffectedObject = new GameObject("Stage").transform;
		PlayerSpineTrackMixSequenceEvent mix = AddChild<PlayerSpineTrackMixSequenceEvent>(timeline.gameObject, "Mix");
		mix.targetType = PlayerTargetSequenceEvent.TargetType.Reference;
		mix.referenceObj = hero;
		mix.trackIndex = 1;
		mix.animationName = "Point";
		mix.mixCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
		mix.Duration = 1f;

		sequencer.Play();
		PlayerLoop.RunFrames(30);
		Assert.InRange(point.Mix, 0.4f, 0.6f);
		sequencer.Stop();
		Assert.Null(skeleton.state.GetCurrent(1));
	}
}
