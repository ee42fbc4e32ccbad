using System.Collections.Generic;
using Game.Tests.JobsWorld;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.SpineParts
{
	public class SpineTests
	{
		public SpineTests()
		{
			PlayerLoop.Reset();
			SkeletonRenderer.updatesEnabled = true;
			SkeletonRenderer.waitForResetSignal = false;
		}

		[Fact]
		public void ScaleTimelineScalesTheBoneBetweenKeysAndHoldsTheLastKey()
		{
			SkeletonData data = new SkeletonData();
			// The arm's setup scale on x is 2, and the timeline's x values are multiplied by it.
			data.FindBone("arm").scaleX = 2f;
			Skeleton skeleton = new Skeleton(data);
			Bone arm = skeleton.FindBone("arm");
			ScaleTimeline timeline = new ScaleTimeline(3);
			// bones.Count - 1 points the timeline at the last bone, the arm found above.
			timeline.boneIndex = skeleton.bones.Count - 1;
			// There are three keys of time, x, y: (0, 1, 1), (1, 1, 1) and (2, 3, 2).
			timeline.frames = new float[] { 0f, 1f, 1f, 1f, 1f, 1f, 2f, 3f, 2f };

			// 1.25 is a quarter of the way from the key at 1 to the key at 2. That gives x = 1 +
			// (3 - 1) × 0.25 = 1.5, and times the setup 2 that is 3. It also gives y = 1 + (2 - 1)
			// × 0.25 = 1.25.
			timeline.Apply(skeleton, 0f, 1.25f, null, 1f);
			Assert.Equal(2f * 1.5f, arm.scaleX, 4);
			Assert.Equal(1.25f, arm.scaleY, 4);

			// Past the last key the values hold at (3, 2), and x times the setup is 6. With alpha
			// 0.5 the bone moves halfway from where it is: x = 3 + (6 - 3) × 0.5 = 4.5, and y =
			// 1.625.
			timeline.Apply(skeleton, 1.25f, 5f, null, 0.5f);
			Assert.Equal(3f + (2f * 3f - 3f) * 0.5f, arm.scaleX, 4);
			Assert.Equal(1.25f + (2f - 1.25f) * 0.5f, arm.scaleY, 4);
		}

		[Fact]
		public void RandomIdlePicksItsNextClipOnlyAfterTheClipCompletes()
		{
			SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			// A Blink clip 0.51 s long, with no timelines, is the only clip the idle can choose.
			asset.GetSkeletonData(false).Animations.Add(new Spine.Animation("Blink", new ExposedList<Timeline>(), 0.51f));
			GameObject go = new GameObject("statue");
			SkeletonAnimation skeletonAnimation = go.AddComponent<SkeletonAnimation>();
			skeletonAnimation.skeletonDataAsset = asset;
			skeletonAnimation.Reset();
			PlayRandomAnimation idle = go.AddComponent<PlayRandomAnimation>();
			idle.spineSkeleton = skeletonAnimation;
			idle.idleAnimNames = new[] { "Blink" };

			PlayerLoop.Step();
			TrackEntry first = skeletonAnimation.state.GetCurrent(0);
			Assert.Equal("Blink", first.Animation.Name);
			Assert.False(first.Loop);
			float completedAt = -1f;
			// Records Time.time when the first entry's Complete event fires.
			first.Complete += (state, track, loops) => completedAt = Time.time;

			// Waits up to 60 frames for track 0 to hold an entry other than the first.
			Assert.True(PlayerLoop.RunUntil(() => skeletonAnimation.state.GetCurrent(0) != null && skeletonAnimation.state.GetCurrent(0) != first, 60));
			Assert.InRange(completedAt, 0.51f, 0.54f);
			// The next clip is set on a frame after the one where the first completed.
			Assert.True(Time.time > completedAt);
		}

		// An enemy's animation with no brain (a prop or an actor in a scene) loops its idle clip.
		[Fact]
		public void AnEnemysAnimationWithoutABrainLoopsItsIdle()
		{
			GameObject go = new GameObject("Actor");
			SkeletonAnimation skeletonAnimation = go.AddComponent<SkeletonAnimation>();
			skeletonAnimation.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			skeletonAnimation.Reset();
			EnemySpineAnimationController animation = go.AddComponent<EnemySpineAnimationController>();
			animation.spineAnimation = skeletonAnimation;
			// Vitals is given with no brain, so the controller has only health to go by.
			animation.vitals = go.AddComponent<Vitals>();

			PlayerLoop.Step();
			Assert.Equal("Idle", skeletonAnimation.state.GetCurrent(0).Animation.Name);
		}

		// A wolf standing still (its brain at rest) loops its idle clip, not its walk.
		[Fact]
		public void AWolfStandingStillLoopsItsIdle()
		{
			GameObject go = new GameObject("Wolf");
			SkeletonAnimation skeletonAnimation = go.AddComponent<SkeletonAnimation>();
			skeletonAnimation.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			skeletonAnimation.Reset();
			WolfSpineAnimationController animation = go.AddComponent<WolfSpineAnimationController>();
			animation.spineAnimation = skeletonAnimation;
			// The brain's object is left inactive, so it gets no Update and stays as built.
			animation.brain = WorldBuilder.Add<WolfBrain>(WorldBuilder.Inactive("WolfBrain"));

			PlayerLoop.Step();
			Assert.Equal("Idle", skeletonAnimation.state.GetCurrent(0).Animation.Name);
		}
	}
}
