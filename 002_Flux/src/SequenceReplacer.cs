using UnityEngine;
using WellFired;

/// <summary>
/// Swaps a level's sequences for other ones (the wulver versions in the beast campaign): a
/// sequence that asks for its replacement is stopped and the replacement paired with it plays
/// instead. A sequence with no pair keeps playing.
/// </summary>
public class SequenceReplacer : MonoBehaviour
{
	[System.Serializable]
	public class Replacement
	{
		public USSequencer original;
		public USSequencer replacement;
	}

	public Replacement[] replacements = new Replacement[0];

	public void StartReplacement(USSequencer sequence)
	{
		for (int i = 0; i < replacements.Length; i++)
		{
			if (replacements[i].original == sequence && replacements[i].replacement != null)
			{
				sequence.Stop();
				replacements[i].replacement.Play();
				return;
			}
		}
	}
}
