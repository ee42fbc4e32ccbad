/// <summary>
/// How an enemy's knockdown animation follows its flight: played at animBaseSpeed plus
/// animSpeedPerHeight per unit of knockup, or in segments up to animMaxHeightTime and from
/// animLandTime at animLandSpeed; the fall gains extraFallGravity and is capped at terminalVelocity.
/// </summary>
[System.Serializable]
public class KnockdownData
{
	public KnockdownAnimType animType;
	public float animBaseSpeed = 1f;
	public float animSpeedPerHeight;
	public float animMaxHeightTime;
	public float animLandTime;
	public float animLandSpeed = 1f;
	public float extraFallGravity;
	public float terminalVelocity = -12f;
}
