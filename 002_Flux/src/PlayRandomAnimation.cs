/*
 * Plays clips chosen at random from idleAnimNames one after another, each once, while the skeleton
 * is valid.
 */
using UnityEngine;

public class PlayRandomAnimation : MonoBehaviour
{
	public Spine.Unity.SkeletonAnimation	spineSkeleton;
	public string[]							idleAnimNames;
	
	public enum IdleState
	{
		Waiting,
		Playing,
	}
	private IdleState	currentState = IdleState.Waiting;
	private string		currentAnimName = string.Empty;
	
	private void Update()
	{
		if (spineSkeleton.valid)
		{
			if (currentState == IdleState.Waiting)
			{
				if (idleAnimNames.Length > 0)
				{
					// Random.Range with int bounds excludes the upper bound, so every index can be
					// chosen and the same clip may come twice in a row.
					currentAnimName = idleAnimNames[UnityEngine.Random.Range(0, idleAnimNames.Length)];
					spineSkeleton.AnimationName = currentAnimName;
					Spine.TrackEntry entry = spineSkeleton.state.GetCurrent(0);
					if (entry != null)
						entry.Loop = false;
					
					currentState = IdleState.Playing;
				}
			}
			else if (currentState == IdleState.Playing)
			{
				Spine.TrackEntry entry = spineSkeleton.state.GetCurrent(0);
				// Playing ends when track 0 is empty or holds another clip, and the next frame
				// picks again.
				if (entry == null || entry.Animation.Name != currentAnimName)
				{
					currentState = IdleState.Waiting;
				}
			}
		}
	}
}
