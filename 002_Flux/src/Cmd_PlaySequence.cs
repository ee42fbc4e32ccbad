/*
 * Console command that plays every USSequencer whose object name equals the argument exactly. It
 * also offers completions from those names. Only objects found by FindObjectsOfType are
 * considered.
 */
using LunarPlugin;
using System.Collections.Generic;
using WellFired;

[CCommand("play_sequence", Description = "Play the sequence with the given name.")]
public class Cmd_PlaySequence : CPlayModeCommand
{
	public void Execute(string name)
    {
		USSequencer[] sequencers = UnityEngine.GameObject.FindObjectsOfType<USSequencer>();
		for( int i = 0; i < sequencers.Length; ++i )
		{
			// Every sequencer with the name is played. A name matching none prints nothing at all.
			if( sequencers[i].name == name )
			{
				sequencers[i].Play();
				Print("Playing " + sequencers[i].name);
			}
		}
	}

	protected override IList<string> AutoCompleteArgs(string commandLine, string token)
	{
		USSequencer[] sequencers = UnityEngine.GameObject.FindObjectsOfType<USSequencer>();

		List<string> sequencerList = new List<string>();
		foreach (var sequencer in sequencers)
		{
			// Matching uses StartsWith, so it is case-sensitive and an empty token lists every
			// sequencer.
			if (sequencer.name.StartsWith(token))
			{
				sequencerList.Add(sequencer.name);
			}
		}

		return sequencerList;
	}
}
