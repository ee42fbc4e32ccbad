/*
 * Starts the tk2d sprite animator on the affected object, from time 0 when forceRestart is set.
 */
using WellFired;
using UnityEngine;

[USequencerEvent("Animation/Play Sprite Animation"), USequencerFriendlyName("Play Sprite Animation")]
public class PlayTK2DSpriteAnimationSequenceEvent : USEventBase
{
	public bool forceRestart = true;
	public float speed = 1.0f;
	public override void FireEvent()
	{
		tk2dSpriteAnimator anim = AffectedObject.GetComponent<tk2dSpriteAnimator>();
		if (anim != null)
		{
			if (forceRestart)
			{
				anim.PlayFrom(0f);
			}
			else
			{
				anim.Play();
			}
			// The frame rate is the default clip's rate times speed, so a 30 fps clip at speed 0.5
			// plays at 15 fps.
			anim.ClipFps = anim.DefaultClip.fps * speed;
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
}
