/// <summary>
/// Timing of an enemy's leap animation: it starts at animStartTime, holds the peak at
/// animMaxHeightTime and plays on from animLandTime at animLandSpeed on landing; the fall gains
/// extraFallGravity and is capped at terminalVelocity.
/// </summary>
[System.Serializable]
public class LeapData
{
	public float animStartTime;
	public float animMaxHeightTime;
	public float animLandTime;
	public float animLandSpeed = 1f;
	public float extraFallGravity;
	public float terminalVelocity = -12f;
}
