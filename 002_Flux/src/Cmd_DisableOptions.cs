/*
 * Console command that sets the global disableOptions flag. It prints only when the flag was
 * previously clear.
 */
using LunarPlugin;

[CCommand("disable_options", Description = "Disables access to options menu during kiosk builds")]
public class Cmd_DisableOptions : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.disableOptions == false)
        {
			GlobalVariables.disableOptions = true;
			Print("Option Menus are disabled");
		}
	}
}
