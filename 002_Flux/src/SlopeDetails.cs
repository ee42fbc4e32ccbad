using UnityEngine;

/// <summary>
/// Slope settings edited in the inspector; all three flags start false, so slopes are off until
/// enabled.
/// </summary>
[System.Serializable]
public class SlopeDetails 
{
    public bool allowSlopes;					
    public bool rotateToSlope;
    public bool fallingWhileSliding;

    public float slopeLookAhead = 0.5f;         // How far infront of the character to look for slopes
    public float rotationSpeed = 0.25f;			// How quickly the player rotates on the slope
    public float maxRotation = 45;				// The maximum angle to rotate on a slope
    public float minSlideRotation = 90;			// The minimum angle at which the player will slide down a angle
    public float maxSlideSpeed = 0.1f;                // The maximum velocity when sliding
}
