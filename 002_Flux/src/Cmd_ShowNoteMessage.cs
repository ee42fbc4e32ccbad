/*
 * Looks up a note by id in the NoteManager and shows it in the top fade-in bar as a prompt
 * labelled Details, bound to the Menu action. By default the bar is cleared first; the -q option
 * appends the note to the existing queue instead. Auto-completion lists note ids.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "show_note_message", Description = "Displays a note using the top fade in bar message system." )]
public class Cmd_ShowNoteMessage : CPlayModeCommand
{
	[CCommandOption( ShortName = "q" )]
	private bool queueMessage = false;
	
	public void Execute( string noteId )
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null" );
			return;
		}
		
		Note note = NoteManager.Instance.GetNote( noteId );
		
		if ( note == null )
		{
			PrintError( "Could not find note \"" + noteId + "\"" );
			return;
		}
		
		if ( !queueMessage )
		{
			SceneManagerResource<ModelessFadeIn>.Instance.ClearMessages( true );
		}
		SceneManagerResource<ModelessFadeIn>.Instance.QueueMessage( note, false, ModelessFadeIn.MessageType.Prompt, "Details", InputManager.ActionType.Menu, string.Empty );
	}
	
	/// <summary>
	/// Ids are matched with a case-sensitive StartsWith against the token, in the order GetNoteList
	/// returns them.
	/// </summary>
	protected override IList<string> AutoCompleteArgs(string commandLine, string token )
	{		
		List<Note> all_notes = NoteManager.Instance.GetNoteList();
		
		List<string> checked_ids = new List<string>();
		
		for ( int i = 0; i < all_notes.Count; ++i )
		{
			if ( all_notes[ i ].id.StartsWith( token ) )
			{
				checked_ids.Add( all_notes[ i ].id );
			}
		}
		
		return checked_ids;
	}
}
