/*
 * Estimates how often each prefab spawns from a named spawn policy group. It repeats the group's
 * policy selection and the chosen policy's prefab pick against the current game session, tallying
 * hits per prefab. It then prints one percentage line per prefab. Group names also feed argument
 * auto-completion.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "list_simulated_spawn_chances", Description = "Simulates spawning a number of times and calculates the chances of different prefabs spawning." )]
public class Cmd_ListSimulatedSpawnChances : CPlayModeCommand
{
	public void Execute( string groupName, int iterations )
	{
		SpawnPolicyGroup target_policy = SingletonResource<SpawnPolicyManager>.Instance.GetPolicyGroup( groupName );
		
		if ( target_policy == null )
		{
			PrintError( "Failed to find group " + groupName );
			return;
		}
		
		Dictionary<GameObject,int> prefab_counts = new Dictionary<GameObject,int>();
		
		
		// Iterations where SelectPolicy returns null are not tallied, so the printed percentages
		// can sum to less than 100.
		for ( int i = 0; i < iterations; ++i )
		{
			SpawnPolicy policy = target_policy.SelectPolicy( GlobalVariables.gameSession );
			
			GameObject prefab = null;
			if ( policy != null )
			{
				prefab = policy.GetPrefab( GlobalVariables.gameSession );			
				
				int count = 1;
				// When the prefab is already present, TryGetValue loads its tally and the tally is
				// incremented; otherwise it starts at one.
				if ( prefab_counts.TryGetValue( prefab, out count ) )
				{
					++count;
				}
				else
				{
					count = 1;
				}
				
				prefab_counts[ prefab ] = count;
			}
		}
		
		int index = 0;
		string[] results = new string[ prefab_counts.Count ];
		
		foreach ( KeyValuePair<GameObject,int> count in prefab_counts )
		{
			// The share is the count divided by iterations, times 100, with two decimals. For
			// example, 250 hits in 1000 iterations prints name(%25.00).
			results[ index ] = count.Key.name + "(%" + ( 100.0f * ( count.Value / (float)iterations ) ).ToString( "N2" ) + ")";
			++index;
		}
		
		Print( results );
	}
	
	
	/// <summary>
	/// Offers the group names that start with the typed token, using a case-sensitive,
	/// culture-sensitive StartsWith.
	/// </summary>
	protected override IList<string> AutoCompleteArgs(string commandLine, string token )
	{		
		string[] names = new string[ SingletonResource<SpawnPolicyManager>.Instance.groups.Length ];
		
		for ( int i = 0; i < names.Length; ++i )
		{
			names[ i ] = SingletonResource<SpawnPolicyManager>.Instance.groups[ i ].groupName;
		}
		
		List<string> checked_names = new List<string>();
		
		foreach ( string name in names )
		{
			if ( name.StartsWith( token ) )
			{
				checked_names.Add( name );
			}
		}
		
		return checked_names;
	}
}
