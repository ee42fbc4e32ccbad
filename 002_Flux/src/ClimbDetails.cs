using UnityEngine;

/// <summary>
/// Climbing settings; climbing is on by default but autoStick starts false.
/// </summary>
[System.Serializable]
public class ClimbDetails
{
    public bool autoStick;                                  // If true the player will automatically stick to climbable objects when overlapping them
    public bool allowClimbing = true;						// If true the player can climb
    public float speed = 2.5f;			                    // How quickly the character can climb up or down colliders
    public float horizontalSpeed = 1.5f;					// How quickly the character can move horizontally, this applies in the ropes as well
    /// <summary>
    /// This is a count of colliders, so it must be a whole number, and with the default 3 the
    /// pull-up happens at the third collider.
    /// </summary>
    public int collidersRequired = 3;                       // Once the colliders below the player reach 'climber.collidersRequired' the player will pull themselves onto the top of the collider
    public float ropeVelocityFactor = 1.33f;				// This is how much velocity a rope will build up if the player is in a rope and using the horizontal movement buttons
    public float ropeSwingForce = 1.5f;                     // This is the initial velocity the player gets if they jump off a rope
    public float climbTopAnimationTime = 1.5f;		        // This is how long the animation the player does to climb to the top of an object
    public float climbTopDownAnimationTime = 1.5f;          // This is how long the animation the player does to climb down from the top of the object

    /// <summary>
    /// Defaults to (0, 0, 0), which applies no offset.
    /// </summary>
    public Vector3 climbOffset;					            // Once grabbed onto a ledge the player is offset by this amount
}
