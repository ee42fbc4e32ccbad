using UnityEngine;

/// <summary>
/// Animation event trigger.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Animation Event Trigger")]
public class AnimationEventTrigger : TriggerBase
{
    /// <summary>
    /// Name we are looking for to set this off.
    /// </summary>
    public string eventName = string.Empty;

    /// <summary>
    /// Animation controller for animation events.
    /// </summary>
    public AnimationController animationController;

    /// <summary>
    /// Unity OnEnable.
    /// </summary>
    void OnEnable()
    {
        // Removing first keeps the handler from being added twice when the component is enabled
        // again; animationController must be assigned.
        animationController.OnAnimationEvent -= OnAnimationEvent;
        animationController.OnAnimationEvent += OnAnimationEvent;
    }

    /// <summary>
    /// Unity OnDestroy.
    /// </summary>
    void OnDestroy()
    {
        if (animationController != null)
        {
            animationController.OnAnimationEvent -= OnAnimationEvent;
        }
    }

    private void OnAnimationEvent(string name, string stringArg, int intArg, float floatArg)
    {
		// Matching events are ignored while this component or its object is inactive.
		if (base.enabled && base.gameObject.activeInHierarchy && name == eventName)
        {
            GameObject other = null;
            // The firing object is the character's brain; for other controllers it stays null.
            if (animationController as EnemySpineAnimationController != null)
            {
                other = (animationController as EnemySpineAnimationController).brain.gameObject;
            }
            else if (animationController as HeroSpineAnimationController != null)
            {
                other = (animationController as HeroSpineAnimationController).brain.gameObject;
            }

            Trigger(other, null);
        }
    }
}
