/// <summary>
/// Low, Medium and High quality or difficulty settings, saved as ints in profiles. Off is below Low,
/// so "detail < minimum" comparisons hold, and Low is 0: the lowest difficulty (Easy) is 0.
/// </summary>
public enum GameOption
{
	Off = -1,
	Low = 0,
	Medium = 1,
	High = 2,
}
