/// <summary>
/// Non-generic entry to EnumHelpers&lt;T&gt;, so the enum type can be given on the method.
/// </summary>
public static class EnumHelpers
{
	public static bool TryConvert<T>(string value, out T target)
	{
		return EnumHelpers<T>.TryConvert(value, out target);
	}
}
