/*
 * Moves the primary selection from the selected hero to the strong weapon it holds, then raises
 * SelectionsUpdated. It prints an error when nothing is selected, the selection has no HeroBrain,
 * or the hero holds no strong weapon.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "select_strong_weapon", Description = "Selects the strong weapon held by the currently selected player.")]
public class Cmd_SelectStrongWeapon : CPlayModeCommand
{
	public void Execute()
	{
		if ( ObjectCommandData.primarySelection == null )
		{
			PrintError( "No object currently selected." );
			return;
		}


		HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
		if ( hero != null )
		{
			if ( hero.HeldStrongWeapon == null )
			{
				PrintError( "Selected player holds no strong weapon." );
				return;
			}

			// The hero is replaced as the selection, so later object commands act on the weapon.
			ObjectCommandData.primarySelection = hero.HeldStrongWeapon.gameObject;

			if ( ObjectCommandData.SelectionsUpdated != null )
			{
				ObjectCommandData.SelectionsUpdated();
			}
		}
		else
		{
			PrintError( "Selected object is not a player." );
		}
	}
}
