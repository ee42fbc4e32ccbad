using UnityEngine;

public class HeroCinematicProxy : MonoBehaviour 
{
	// puppet skeleton used to follow player during cinematic sequences
	// player-controlled heroes update minion data inside this skeleton
	public SkeletonAnimation puppet;

	/// control data
	private HeroBrain attachedBrain;
	private HeroSpineAnimationController animController;
	
	/// <summary>
	/// Attaching a new brain first detaches any previous one.
	/// </summary>
	public void Attach( HeroBrain brain )
	{
		if( attachedBrain != null )
		{
			Detach();
		}
		attachedBrain = brain;
		animController = brain.heroAnimation;
	}

	public void Attach( int playerNum )
	{
		// Player numbers past the end of the player list are ignored, leaving the current
		// attachment unchanged.
		if( playerNum < AIBlackboard.Instance.Players.Count )
		{
			var playerBrain = AIBlackboard.Instance.Players[playerNum].GetComponent<HeroBrain>();
			if( playerBrain != null )
			{
				Attach( playerBrain );
			}
		}
	}

	public void Detach()
	{
		attachedBrain = null;
		animController = null;
	}

}
