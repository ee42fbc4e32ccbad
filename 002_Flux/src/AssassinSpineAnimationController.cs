using UnityEngine;
using Spine;

/// <summary>
/// The animation controller for the Assassin
/// </summary>
public class AssassinSpineAnimationController : EnemySpineAnimationController
{
    #region Public Vars

    public string spinAnimName = string.Empty;                                  // The name of the spin animation
    [HideInInspector]
    public bool spinning;                                                       // Whether or not the assassin is spinning

    #endregion

    #region AnimationController Overrides

    /// <summary>
    /// Update the controller when we're in the looped state
    /// </summary>
    /// <param name="dt"></param>
    protected override void UpdateLooped(float dt)
    {
        // The spin loop overrides all movement-based animation while spinning, provided a spin
        // animation name is set.
        if (spinning && !string.IsNullOrEmpty(spinAnimName))
        {
            // The animation is only set when it changes, so the spin loop isn't restarted every
            // frame.
            if (loopedAnim == null || loopedAnim.Animation.Name != spinAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, spinAnimName, true);
                loopedAnim.TimeScale = animSpeedFactor;
            }
        }
        else
        {
            base.UpdateLooped(dt);
        }
    }

    #endregion
}
