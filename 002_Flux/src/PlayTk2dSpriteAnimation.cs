/*
 * Plays each assigned tk2d sprite animator, from the start when forceRestart is set, and scales
 * its frame rate by speed.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Sprites/Play Sprite Animation")]
public class PlayTK2DSpriteAnimation : TriggerHandler
{
	public tk2dSpriteAnimator[] animators;
	public bool forceRestart = true;
	public float speed = 1f;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		for (int i = 0; i < animators.Length; i++)
		{
			if (forceRestart)
			{
				animators[i].PlayFrom(0f);
			}
			else
			{
				animators[i].Play();
			}
			// This scales the default clip's fps: 12 fps at speed 2 gives 24.
			animators[i].ClipFps = animators[i].DefaultClip.fps * speed;
		}
	}
}
