// Stand-in for the Lunar console plug-in's CCommandOptionAttribute: marks a command's field as an option set by --Name (default the field's name) or -ShortName.
using System;

namespace LunarPlugin
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CCommandOptionAttribute : Attribute
	{
		public string Name { get; set; }

		public string ShortName { get; set; }

		public string Description { get; set; }

		public string Values { get; set; }
	}
}
