/// <summary>
/// Which ends of a vibration segment ramp: the start (UP), the end (DOWN) or both.
/// </summary>
[System.Flags]
public enum VibrateDirection
{
	UP = 1,
	DOWN = 2,
	BOTH = UP | DOWN,
}
