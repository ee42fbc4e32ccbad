/*
 * A clip of six frames at 30 fps that plays once lasts 6 / 30 = 0.2 s. tkDestroyAnimationComplete
 * plays it from the start, and the object is gone within frames of the clip's end.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.SpineParts
{
	public class Tk2dTests
	{
		public Tk2dTests()
		{
			PlayerLoop.Reset();
		}

		[Fact]
		public void AnimatorCompletesAOneShotClipAndTheEffectDestroysItself()
		{
			GameObject go = new GameObject("blood");
			tk2dSpriteAnimation library = go.AddComponent<tk2dSpriteAnimation>();
			tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
			clip.name = "splash";
			clip.fps = 30f;
			clip.wrapMode = tk2dSpriteAnimationClip.WrapMode.Once;
			// There are six empty frame slots, and only their count sets the clip's length.
			clip.frames = new tk2dSpriteAnimationFrame[6];
			library.clips = new[] { clip };
			tk2dSpriteAnimator animator = go.AddComponent<tk2dSpriteAnimator>();
			animator.Library = library;
			tkDestroyAnimationComplete effect = go.AddComponent<tkDestroyAnimationComplete>();
			effect.playOnStart = true;

			PlayerLoop.RunFrames(10);
			Assert.True(go != null);
			Assert.True(animator.IsPlaying("splash"));
			Assert.True(PlayerLoop.RunUntil(() => go == null, 10));
			// The object is destroyed at about 0.2 s, checked to one decimal place.
			Assert.Equal(0.2f, Time.time, 1);
		}
	}
}
