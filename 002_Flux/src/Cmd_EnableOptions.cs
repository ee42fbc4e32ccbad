/*
 * Console command that clears the global disableOptions flag. It prints a message only when the
 * flag was set before.
 */
using LunarPlugin;

[CCommand("enable_options", Description = "Enables access to options menu during kiosk builds")]
public class Cmd_EnableOptions : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.disableOptions == true)
        {
			GlobalVariables.disableOptions = false;
			Print("Option Menus are enabled");
        }
    }
}
