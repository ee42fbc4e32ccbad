/*
 * Moves the primary selection from the selected hero to the weapon or projectile it holds, then
 * raises SelectionsUpdated. It prints errors for no selection, no HeroBrain, or empty hands.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "select_weapon", Description = "Selects the weapon held by the currently selected player.")]
public class Cmd_SelectWeapon : CPlayModeCommand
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
			if ( hero.HeldWeapon == null && hero.HeldProjectile == null )
			{
				PrintError( "Selected player is not holding a weapon." );
				return;
			}

			// HeldWeapon takes priority. HeldProjectile is chosen only when no weapon is held, and
			// the check above guarantees one of them is set.
			ObjectCommandData.primarySelection = ( hero.HeldWeapon == null ) ? hero.HeldProjectile.gameObject : hero.HeldWeapon.gameObject;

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
