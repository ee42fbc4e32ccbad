using UnityEngine;

/// <summary>
/// Ledge settings; hanging is on by default, but autoGrab starts false so the player must press up.
/// </summary>
[System.Serializable]
public class LedgeDetails
{
    public bool autoGrab;                               // If true the player will automatically grab onto ledges when inside them, if false the player has to press up to grab onto the ledge
    public bool canLedgeHang = true;					// If true the player can grab onto and ledge and hang off it
    public bool grabOnlyInFacingDirection = true;		// If true the player will only grab onto ledges when the are facing the ledge, if false the player will grab onto any ledge next to them
    public bool jumpOnlyInOppositeDirection = true;		// If true the player will only jump off the ledge if heading in the direction away from the ledge (except if autoGrab = true) 

    public float autoGrabDistance = 0.1f;               // How close on the x axis the player needs to be to the ledge before it automaticallys grabs onto the ledge
    /// <summary>
    /// Same default as the wall jump's oppositeDirectionTime, so both jumps lock facing for 0.5
    /// seconds.
    /// </summary>
    public float oppositeDirectionTime = 0.5f;          // How long the player is facing the opposite direction if they jump off a ledge
    public float jumpVelocity = 7;						// How high the player will jump off a ledge
    /// <summary>
    /// Keep this between 0 and 1; with the default 0.4 the grab triggers 40% of the way along the
    /// ledge.
    /// </summary>
    public float graspPoint = 0.4f;						// How far along the ledge the transition (grab) will trigger (0 is at the start of the grab, 1 is at the end)
    public float graspLeeway = 0.1f;                    // How much leway you have for grabbing onto the ledge (0.1f willl allow you to miss it by 0.1 seconds)
    public float ledgeDropTime = 0.15f;					// How long the player needs to be holding down while grabbing a ledge before they will drop off the ledge
    /// <summary>
    /// Both times default to zero, so they need setting to match the length of the animations.
    /// </summary>
    public float transitionTime;						// How long the transition animation (climbing up onto a platform from a ledge) takes
    public float climbTime;						        // How long the climbing animation takes (using climb up button to climb onto a platform from a ledge)

    /// <summary>
    /// Defaults to (0, 0) and only fits square characters, so it needs tuning for each character.
    /// </summary>
    public Vector2 edgeDetectionOffset;					// This aligns the ledge detection collider with the characters top right corner (only works on a square character, this will not work on circle, triangle etc characters)
    public Vector3 hangOffset;					        // This is the offset that is applied to the player so that when they are grabbing onto a ledge they will appear to be grabbing rather than dangling off it
    public Vector3 climbOffset;					        // This is the offset that is applied to the player when they are climbing up onto a platorm from a ledge
}
