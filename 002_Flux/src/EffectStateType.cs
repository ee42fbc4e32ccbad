/// <summary>
/// States an EffectStateArea puts on a character.
/// </summary>
public enum EffectStateType
{
	Wet,
	Blood,
}
