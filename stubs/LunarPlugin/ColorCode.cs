// Stand-in for the Lunar console plug-in's ColorCode and its string colouring extension (the console's output is plain text, so colour leaves the text as it is).
namespace LunarPlugin
{
	public enum ColorCode
	{
		Red,
		Green
	}
}

namespace LunarPluginInternal
{
	public static class StringColorExtensions
	{
		public static string C(this string text, LunarPlugin.ColorCode color)
		{
			return text;
		}
	}
}
