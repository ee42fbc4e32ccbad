/*
 * Holds one vibration type with its timeline and a loaded flag, and exposes a static definitions
 * array through LoadDefinitions.
 */
using UnityEngine;

public class VibrationDefinition
{
	public VibrationType vibrationType;
    
	public static VibrationDefinition[] LoadDefinitions()
	{
		return allDefinitions;
	}

	[HideInInspector]
	public bool isLoaded;

	public VibrationTimeline timeline;

	private static VibrationDefinition[] allDefinitions = null;
}
