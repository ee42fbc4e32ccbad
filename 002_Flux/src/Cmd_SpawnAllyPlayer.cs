/*
 * Spawns an AI ally of a chosen character near player one. The argument is parsed as a
 * PlayerCharacter and a point on the navigation data is searched for around player one. The
 * matching friendly prefab is then loaded from Resources and placed at that point. The -e option
 * and player one's facing are copied onto its PlayerAllyBrain.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "spawn_ally_player", Description = "Spawns a new ally AI controlled player." )]
public class Cmd_SpawnAllyPlayer : CPlayModeCommand
{
	[CCommandOption( Name = "essential", ShortName = "e" )]
	private bool isEssential = false;
	
	public void Execute( string playerCharacterType )
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null" );
			return;
		}
		
		// This default is overwritten by Enum.Parse, and a failed parse jumps to the catch before
		// it is used.
		PlayerCharacter character = PlayerCharacter.Caradoc;
		
		try
		{
			character = (PlayerCharacter)Enum.Parse( typeof( PlayerCharacter ), playerCharacterType );
			
			Vector3 position = LevelController.Instance.players[ 0 ].transform.localPosition;
			
			Vector3 nav_position = Vector3.zero;
			Vector3 direction = Vector3.right;
			
			// Candidates are tried in order: 2 units right, 1 forward, 1 back, then 2 left of
			// player one. The first search that succeeds wins. For example, a player at (4,0,0) is
			// tried first at (6,0,0).
			bool found_nav = NavUtils.GetNearestPosition( position + direction * 2.0f, 0.5f, int.MaxValue, out nav_position );
			if ( !found_nav )
			{
				found_nav = NavUtils.GetNearestPosition( position + Vector3.forward, 0.5f, int.MaxValue, out nav_position );
			}
			
			if ( !found_nav )
			{
				found_nav = NavUtils.GetNearestPosition( position - Vector3.forward, 0.5f, int.MaxValue, out nav_position );
			}
			
			if ( !found_nav )
			{
				found_nav = NavUtils.GetNearestPosition( position - direction * 2.0f, 0.5f, int.MaxValue, out nav_position );
			}
			
			
			// If all four searches fail, nothing is spawned and no message is printed.
			if ( found_nav )
			{				
				string friendly_prefab_path = "Characters/FriendlyCharacter-Caradoc";
				
				// A parsed value other than these three keeps the Caradoc path.
				switch ( character )
				{
					case PlayerCharacter.Caradoc:
						friendly_prefab_path = "Characters/FriendlyCharacter-Caradoc";
						break;
					case PlayerCharacter.Brennus:
						friendly_prefab_path = "Characters/FriendlyCharacter-Brennus";
						break;
					case PlayerCharacter.Guinevere:
						friendly_prefab_path = "Characters/FriendlyCharacter-Guinevere";
						break;
				}
				
				GameObject prefab = Resources.Load<GameObject>( friendly_prefab_path );
				
				if ( prefab != null )
				{
					GameObject new_character = GameObject.Instantiate( prefab, nav_position, Quaternion.identity );
					
					PlayerAllyBrain ally_brain = new_character.GetComponent<PlayerAllyBrain>();
					
					if ( ally_brain != null )
					{
						ally_brain.isEssential = isEssential;
						// Faces the ally in player one's current direction.
						ally_brain.ForceDirection( LevelController.Instance.players[ 0 ].characterController.CurrentDirection );
					}
				}
			}
		}
		catch ( Exception )
		{
			// Any exception thrown in the try block, not only a failed parse, is reported with
			// this message.
			PrintError( "Invalid character type \"" + playerCharacterType + "\"" );
		}
	}
	
	/// <summary>
	/// The three names are added to a static list once and returned unfiltered for any token.
	/// </summary>
	protected override IList<string> AutoCompleteArgs( string commandLine, string token )
	{
		if ( autoCompleteResults.Count == 0 )
		{
			autoCompleteResults.Add( "Caradoc" );
			autoCompleteResults.Add( "Brennus" );
			autoCompleteResults.Add( "Guinevere" );
		}
		
		return autoCompleteResults;
	}
	
	static List<string> autoCompleteResults = new List<string>();
}
