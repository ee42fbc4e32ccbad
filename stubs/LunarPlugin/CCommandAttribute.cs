// Stand-in for the Lunar console plug-in's CCommandAttribute: marks a class as a console command with the name typed to run it.
using System;

namespace LunarPlugin
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class CCommandAttribute : Attribute
	{
		public CCommandAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public string Description { get; set; }

		// Suggested argument values (for completion only; other values are accepted).
		public string Values { get; set; }
	}
}
