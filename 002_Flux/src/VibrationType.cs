/// <summary>
/// Rumble patterns, one VibrationDefinition each (VibrationManager accepts fewer than 12).
/// </summary>
public enum VibrationType
{
	SoftClick,
	MediumClick,
	HardClick,
	LongMediumClick,
	ClickThenWhoosh,
	DelayedWhoosh,
	RegularSwing,
	HeavySwing,
	Execution,
}
