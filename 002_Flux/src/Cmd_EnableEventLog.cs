/*
 * Console command that turns event logging on by setting the global eventLogEnabled flag.
 */
using LunarPlugin;

[CCommand("enable_event_log", Description = "Enables event logging to a local file.")]
public class Cmd_EnableEventLog : CPlayModeCommand
{
    public void Execute()
    {
		GlobalVariables.eventLogEnabled = true;
		Print("Event log is enabled");
	}
}
