/*
 * Extends FullscreenVideoPlayer with fixed 1920 by 1080, 30 fps constants, an image field and an
 * audio source.
 */
using UnityEngine.UI;
using UnityEngine;

public class XboxOneVideoPlayer : FullscreenVideoPlayer
{
	public const int VideoWidth = 1920;
	public const int VideoHeight = 1080;
	public const int VideoFramerate = 30;

	public RawImage movieImage;
	public AudioSource audioSource;
}
