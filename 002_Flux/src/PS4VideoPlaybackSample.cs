/*
 * A FullscreenVideoPlayer subclass whose only addition is a UI Image field.
 */
using UnityEngine;
using UnityEngine.UI;

public class PS4VideoPlaybackSample : FullscreenVideoPlayer {

	public Image videoImage;
}
