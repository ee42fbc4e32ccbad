using UnityEngine;

/// <summary>
/// Serializable lets Unity show and save these fields in the inspector of whatever component holds
/// this object.
/// </summary>
[System.Serializable]
public class MovementDetails
{

    public MovementStyle movementStyle;
    public float walkSpeed = 3;									// Horizontal walking velocity
    public float runSpeed = 5;									// Horizontal running velocity
    public float acceleration = 75;								// How long it takes to reach target speed
    public float drag = 1.15f;									// How long it takes to come to a stop (whilst on the ground)
    /// <summary>
    /// Negative because downward velocity is negative, matching the negative gravity default in
    /// SetUpPhysics.
    /// </summary>
    public float terminalVelocity = -12;						// Maximum falling velocity
    public float skinSize = 0.001f;								// This is a size of a small buffer around the character which helps deal with issues when the character is flush against the wall
    public bool jumpAtRunSpeed;					                // If true then when the character jumps at high speed they jump higher and further, if false all they jump height is the same
    public bool lockZInAir;                                   // If true then while in the air you will not be able to move the character forwards or backwards
    public TimeScaleType timeScaleType;                         // How you want to deal with time when changing the time scale (not recommened to fiddle with this)
}
