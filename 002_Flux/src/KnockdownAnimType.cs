/// <summary>
/// How a knockdown animation is timed: its speed follows the height, or it is played in segments
/// (rise, fall, land).
/// </summary>
public enum KnockdownAnimType
{
	Speed,
	Segmented,
}
