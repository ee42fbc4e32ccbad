/*
 * Prints the names of the prefabs in the WeaponPrefabData resource's weaponPrefabs array, one per
 * line. It prints an error instead when the resource instance is null.
 */
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "list_weapons", Description = "List weapons which can be spawned through the console." )]
public class Cmd_ListWeapons : CPlayModeCommand
{
	public void Execute()
	{
		WeaponPrefabData weapon_data = SingletonResource<WeaponPrefabData>.Instance;
		
		if ( weapon_data == null )
		{
			PrintError( "Failed to load weapon prefab data." );
			return;
		}
		
		List<string> results = new List<string>();
		
		// Names appear in array order.
		for ( int i = 0; i < weapon_data.weaponPrefabs.Length; ++i )
		{
			results.Add( weapon_data.weaponPrefabs[ i ].name );
		}
		
		Print( results.ToArray() );
	}
}
