/// <summary>
/// How a knocked-down enemy comes down: by its own velocity and gravity, or along a forced path.
/// </summary>
public enum KnockdownFallType
{
	Physics,
	Forced,
}
