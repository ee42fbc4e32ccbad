using UnityEngine;

/// <summary>
/// Wall settings; canWallJump and canWallSlide start false, so both wall moves are off until
/// enabled.
/// </summary>
[System.Serializable]
public class WallDetails 
{
    public bool canWallJump;								// If true character can jump off a wall
    public bool canWallSlide;								// If true character can slide down walls

    public bool easyWallJump = true;						// If true then jumping gives the character extra lift (if character not moving). This makes it easier to get over walls	
    public bool wallJumpOnlyInOppositeDirection = true;		// If true then the player can only wall jump if not moving in the wall direction, if false then the player can always wall jump

    public float wallSlideGravityFactor = 0.33f;			// How mich the gravity will be reduced by if sliding down a wall
    public float oppositeDirectionTime = 0.5f;          	// How long the player is facing the opposite direction if they wall jump off a wall
    public float wallSlideAdditionalDistance = 0.05f;       // This is extra distance added to the wall slide length to counteract some wall slide issues
    public float wallJumpTime = 0.33f;						// How long the player will be constantly receiving the wall jump velocity for

    /// <summary>
    /// Defaults to (0, 0), so it must be set per character for the detection collider to line up
    /// with the corner.
    /// </summary>
    public Vector2 edgeDetectionOffset;                     // This aligns the wall detection collider with the characters top right corner (only works on a square character, this will not work on circle, triangle etc characters)
}
