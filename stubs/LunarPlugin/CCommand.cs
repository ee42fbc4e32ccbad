// Stand-in for the Lunar console plug-in's CCommand and CPlayModeCommand: the base of every console command; Print, PrintError and PrintIndent write lines to the console's output.
using System.Collections.Generic;
using UnityEngine;

namespace LunarPlugin
{
	public abstract class CCommand
	{
		public string Name { get; internal set; }

		internal virtual bool IsAvailable
		{
			get { return true; }
		}

		protected void Print(string message)
		{
			Lunar.Output.WriteLine(message);
		}

		protected void Print(string[] items)
		{
			foreach (string item in items)
			{
				Lunar.Output.WriteLine(item);
			}
		}

		protected void PrintIndent(string message)
		{
			Lunar.Output.WriteLine("  " + message);
		}

		protected void PrintError(string message)
		{
			Lunar.PrintError(message);
		}

		// Values offered when completing this command's arguments; null offers none.
		protected virtual IList<string> AutoCompleteArgs(string commandLine, string token)
		{
			return null;
		}
	}

	public abstract class CPlayModeCommand : CCommand
	{
		internal override bool IsAvailable
		{
			get { return Application.isPlaying; }
		}
	}
}
