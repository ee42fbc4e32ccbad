/*
 * At Start, loads each listed resource path and discards the result.
 */
using UnityEngine;

public class PreloadAudio : MonoBehaviour
{
	public string[] preloadClips;

	private void Start()
	{
		for (int i = 0; i < preloadClips.Length; i++)
		{
			Resources.Load(preloadClips[i]);
		}
	}
}
