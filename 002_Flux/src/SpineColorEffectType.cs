/// <summary>
/// Colour effects a SpineColorController plays on a skeleton.
/// </summary>
public enum SpineColorEffectType
{
	Tint,
	Flash,
	Fade,
	FadeSlots,
}
