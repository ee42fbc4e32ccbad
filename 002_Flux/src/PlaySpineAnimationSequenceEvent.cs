/*
 * Plays a named Spine animation on track 0 of the SkeletonAnimation found under the target, at a
 * given speed. It can hook the hero, enemy or wolf Spine controllers on the same object to the
 * entry's complete and event callbacks. In the editor, ProcessEvent poses the skeleton at the
 * passed time. Stopping clears the track that is still playing that animation.
 */
using UnityEngine;
using WellFired;
using Spine;

[USequencerFriendlyName("Play Spine")]
[USequencerEvent("Animation/Play Spine")]
public class PlaySpineAnimationSequenceEvent : PlayerTargetSequenceEvent
{
	public bool loop;
	
	public string animationName = string.Empty;
	public bool registerEvents = true;
	public bool registerComplete = true;
	
	public float speed = 1.0f;
	public float length = 1f;

	SkeletonAnimation skeletonAnimation;
	Spine.Animation spineAnimation;

	public override void FireEvent()
	{
		// The component is found once and then reused, so a later change of target does not change
		// the skeleton this event drives.
		if (skeletonAnimation == null)
		{
			GameObject target = GetTarget();
			if (target != null)
			{
				skeletonAnimation = target.GetComponentInChildren<SkeletonAnimation>(); 
			}
		}
		
		// The animation is set only on an enabled component whose object is active in the
		// hierarchy; otherwise the fire does nothing.
		if (skeletonAnimation != null && skeletonAnimation.enabled && skeletonAnimation.gameObject.activeInHierarchy)
		{
			if (skeletonAnimation.state == null)
			{
				skeletonAnimation.Reset();
			}

			TrackEntry entry = null;
			entry = skeletonAnimation.state.SetAnimation(0, animationName, loop);

			entry.TimeScale = speed;
			
			if (registerEvents || registerComplete)
			{
				HeroSpineAnimationController hero = skeletonAnimation.GetComponent<HeroSpineAnimationController>();
				if (hero != null)
				{
					if (registerComplete)
					{
						// Removing the handler before adding it means that firing again on an
						// entry already hooked does not attach a second copy. Every controller of
						// the three that is present gets hooked.
						entry.Complete -= new AnimationState.CompleteDelegate(hero.OnComplete);
						entry.Complete += new AnimationState.CompleteDelegate(hero.OnComplete);
					}
					if (registerEvents)
					{
						entry.Event -= new AnimationState.EventDelegate(hero.OnEvent);
						entry.Event += new AnimationState.EventDelegate(hero.OnEvent);
					}
				}

				EnemySpineAnimationController enemy = skeletonAnimation.GetComponent<EnemySpineAnimationController>();
				if (enemy != null)
				{
					if (registerComplete)
					{
						entry.Complete -= new AnimationState.CompleteDelegate(enemy.OnComplete);
						entry.Complete += new AnimationState.CompleteDelegate(enemy.OnComplete);
					}
					if (registerEvents)
					{
						entry.Event -= new AnimationState.EventDelegate(enemy.OnEvent);
						entry.Event += new AnimationState.EventDelegate(enemy.OnEvent);
					}
				}

				WolfSpineAnimationController wolf = skeletonAnimation.GetComponent<WolfSpineAnimationController>();
				if (wolf != null)
				{
					if (registerComplete)
					{
						entry.Complete -= new AnimationState.CompleteDelegate(wolf.OnComplete);
						entry.Complete += new AnimationState.CompleteDelegate(wolf.OnComplete);
					}
					if (registerEvents)
					{
						entry.Event -= new AnimationState.EventDelegate(wolf.OnEvent);
						entry.Event += new AnimationState.EventDelegate(wolf.OnEvent);
					}
				}
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
		// This runs only outside play mode. The matching track's time is set to the passed value
		// times speed, so 0.5 at speed 2 poses the animation at 1.0. The state is then applied to
		// the skeleton.
		if (skeletonAnimation != null && !Application.isPlaying)
		{
			int i = 0;
			TrackEntry entry = skeletonAnimation.state.GetCurrent(i);
			while (entry != null)
			{
				if (entry.Animation.Name == animationName)
				{
					entry.Time = deltaTime * speed;
					break;
				}
				i++;
				entry = skeletonAnimation.state.GetCurrent(i);
			}
		    skeletonAnimation.state.Apply(skeletonAnimation.skeleton);
		}
	}

	public override void StopEvent()
	{
		if (skeletonAnimation == null)
		{
			GameObject target = GetTarget();
			if (target != null)
			{
				skeletonAnimation = target.GetComponentInChildren<SkeletonAnimation>(); 
			}
		}
		
		if (skeletonAnimation != null && skeletonAnimation.valid && skeletonAnimation.state != null)
		{
			int i = 0;
			TrackEntry entry = skeletonAnimation.state.GetCurrent(i);
			// Tracks are scanned upward from 0 until the first empty one, and only the first track
			// playing this animation name is cleared.
			while (entry != null)
			{
				if (entry.Animation.Name == animationName)
				{
					skeletonAnimation.state.ClearTrack(i);				
					break;
				}
				i++;
				entry = skeletonAnimation.state.GetCurrent(i);
			}
		}
	}
}
