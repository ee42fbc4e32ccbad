/*
 * Sets a named Spine animation on track 0 of the skeleton found under animationTarget, or under
 * the triggering object when no target is set. It can route that track entry's complete and event
 * callbacks to a hero or enemy Spine animation controller on the same object.
 */
using UnityEngine;
using Spine;

[AddComponentMenu("Melroto/Handlers/Animation/Play Spine Animation")]
public class PlaySpineAnimation : TriggerHandler
{
    public GameObject animationTarget;
    public bool loop = false;
    public string animationName = string.Empty;
    public bool registerEvents = true;
    public bool registerComplete = true;
    public float speed = 1f;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        SkeletonAnimation skeletonAnimation = animationTarget == null ? (other == null ? null : other.GetComponentInChildren<SkeletonAnimation>()) :
                                              animationTarget.GetComponentInChildren<SkeletonAnimation>();

        if (skeletonAnimation != null)
        {
            // A skeleton whose animation state has not been built yet is reset first, because
            // SetAnimation below needs that state.
            if (skeletonAnimation.state == null)
            {
	            skeletonAnimation.Reset();
            }
            
			TrackEntry entry = null;
			entry = skeletonAnimation.state.SetAnimation(0, this.animationName, this.loop);
			entry.TimeScale = speed;
			if (this.registerEvents || this.registerComplete)
			{
				HeroSpineAnimationController heroController = skeletonAnimation.GetComponent<HeroSpineAnimationController>();
				if (heroController != null)
				{
					if (this.registerComplete)
					{
						// Removing the handler before adding it keeps the controller subscribed at
						// most once to this entry.
						entry.Complete -= heroController.OnComplete;
						entry.Complete += heroController.OnComplete;
					}
					if (this.registerEvents)
					{
						entry.Event -= heroController.OnEvent;
						entry.Event += heroController.OnEvent;
					}
				}
				// This is checked independently of the hero controller, so an object with both
				// controllers gets callbacks routed to each of them.
				EnemySpineAnimationController enemyController = skeletonAnimation.GetComponent<EnemySpineAnimationController>();
				if (enemyController != null)
				{
					if (this.registerComplete)
					{
						entry.Complete -= enemyController.OnComplete;
						entry.Complete += enemyController.OnComplete;
					}
					if (this.registerEvents)
					{
						entry.Event -= enemyController.OnEvent;
						entry.Event += enemyController.OnEvent;
					}
				}
			}
        }
    }
}
