using UnityEngine;

/// <summary>
/// Serializable so Unity can edit and save these jump settings on the owning component.
/// </summary>
[System.Serializable]
public class JumpDetails
{
    public bool canDoubleJump;							// If true the character can jump a second time while in the air
    public float jumpVelocity = 10;						// The velocity the character is applied with when they jump from the ground
    public float doubleJumpVelocity = 8;				// The velocity the character is applied with when they jump in the air (only enabled if canDoubleJump = true)
    public float jumpTimer = 0.2f;                      // How quickly the character can repeat the jump function, this is not a quick people will use (this is the initial 'lockout')
    public float jumpHeldTime = 0.25f;                  // How long the character will have jump velocity applied to them per jump
    public float jumpFrameVelocity = 25;                // How long the velocity will be constantly applied per second
    public float drag = 1.005f;		                    // How quickly the character slows from jumping (mid-air drag)
    /// <summary>
    /// Negative so that it pushes the character downward.
    /// </summary>
    public float fallVelocity = -1;                     // Instant velocity to apply when the character drops off a ledge

    /// <summary>
    /// These three start at zero, so none of them has any effect until set in the inspector.
    /// </summary>
    public float inheritParentVelocityFactor;		    // How much of the characters horizontal velocity they will recieve from a platform
    public float extraVelocity;							// Extra velocity given to the character after they jump
    public float extraVelocityDrag;                     // How quickly the extra velocity will disppate (note: this drag is independantly)
}
