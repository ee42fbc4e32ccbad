using UnityEngine;

/// <summary>
/// Crouch settings; crouching and sliding are on by default, but jumping while crouched is off.
/// </summary>
[System.Serializable]
public class CrouchDetails
{
    public bool canCrouch = true;						// If true the player can crouch (includes crawling)
    public bool canCrouchSlide = true;				    // If true the player can slide, if false the player cannot slide
    public bool canCrouchJump;						    // If true the player can jump while crouching, if false the player cannot jump while crouching

    /// <summary>
    /// Keep this value above minVelocityForStopSlide. With 3 and 1.75, a slide starts at 3 and
    /// carries on until the speed drops below 1.75.
    /// </summary>
    public float minVelocityForSlide = 3;				// This is the minimum speed the player needs to be moving at before they'll slide
    public float minVelocityForStopSlide = 1.75f;		// This is the speed the player needs to drop to before they stop sliding, when the value dips below this they will go into a crouched walking state
    public float slideDrag = 0.6f;						// This is how quickly the player will slow down when sliding looking at the above descriptions will help demonstrate how drag works here, its pretty straight forward

    public bool useHeightReduction;						// If true then when the player crouches they will be shorter thereby fitting through small spaces, using this requires the character having two triggers to detect when the user can stand back up again
    public float heightReductionFactor = 2f;			// How much smaller the character will become when crouched
    /// <summary>
    /// Both of these default to zero, so set them when height reduction is used.
    /// </summary>
    public float ignoredSideCollidersHigherThan;	    // This is the lowest the characters side trigger can be expected to go whilst crouching (needed to ensure that the characters centre y position is not also affected)
    public float headDetectionDistance;				    // The distance that is searched above the player when crouched
}
