/*
 * Asks the map screen, when one exists, to refresh which of its map points are unlocked.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "update_map_points", Description = "Updates the visibility of all map points." )]
public class UpdateMapPoints : CPlayModeCommand
{
	public void Execute()
	{
		if ( MapScreenNew.Instance != null )
		{
			MapScreenNew.Instance.UpdateUnlockedMapPoints();
		}
	}
}
