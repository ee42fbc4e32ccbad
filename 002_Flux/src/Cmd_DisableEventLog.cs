/*
 * Console command that turns event logging off by clearing the global eventLogEnabled flag.
 */
using LunarPlugin;

[CCommand("disable_event_log", Description = "Disables event logging to a local file.")]
public class Cmd_DisableEventLog : CPlayModeCommand
{
    public void Execute()
    {
		GlobalVariables.eventLogEnabled = false;
		Print("Event log is disabled");
	}
}
