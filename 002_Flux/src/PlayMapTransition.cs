/*
 * Plays a map screen start transition chosen by parsing the argument as a
 * MapScreenNew.TransitionMode name. Nothing happens without a map screen instance, and a name that
 * is not a mode makes Enum.Parse throw.
 */
using System;

using UnityEngine;

using LunarPlugin;


[CCommand( "play_map_transition", Description = "Plays the map transition given based on current game state.", Values = "CampaignIntro,FromMenu,ReturnFromLevel,LevelComplete" )]
public class PlayMapTransition : CPlayModeCommand
{
	public void Execute( string name )
	{
		if ( MapScreenNew.Instance != null )
		{
			MapScreenNew.TransitionMode transition = (MapScreenNew.TransitionMode)Enum.Parse( typeof(MapScreenNew.TransitionMode), name );
			
			MapScreenNew.Instance.PlayMapStartTransition( transition );
		}
	}
}
