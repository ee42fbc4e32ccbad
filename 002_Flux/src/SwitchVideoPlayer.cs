/*
 * Declares a video player subclass with fixed 2048 texture-size constants.
 */
using UnityEngine;

using UnityEngine.UI;

public class SwitchVideoPlayer : FullscreenVideoPlayer
{
    public const int TextureWidth = 2048;
    public const int TextureHeight = 2048;
    public RawImage movieImage;
    public Material movieMaterial;
}
