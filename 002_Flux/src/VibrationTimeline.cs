/// <summary>
/// A vibration pattern sampled once a frame: GetFrames long, with a value for each frame t for
/// which HasValuesAt(t) is true.
/// </summary>
public interface VibrationTimeline
{
	int GetFrames();

	bool HasValuesAt(int t);

	VibrationValueContainer ValuesAt(int t);
}
