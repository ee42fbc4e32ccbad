/*
 * Plays fullscreen videos through an AVPro MediaPlayer shown on a UGUI display, filling in the
 * FullscreenVideoPlayer contract. PlayVideo opens the file and starts a short grace window.
 * IsPlaying is polled afterwards; it reports the playback state and also turns the display from
 * black to white once frames play. Disabling the component closes the video.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;

public class AVProPlayer : FullscreenVideoPlayer
{
    public MediaPlayer mediaPlayer;
    public DisplayUGUI videoImage;

    float videoStartTime;

    public override bool PlayVideo(string videoName)
    {
        // Volume is the voice volume scaled by the shared global factor, and UpdateVolume
        // recomputes it the same way.
        mediaPlayer.m_Volume = GlobalVariables.voiceVolume * FullscreenVideoPlayer.GlobalVolumeFactor;

        string filename = videoName + ".mp4";
        string path = System.IO.Path.Combine(Application.streamingAssetsPath, filename);
        // Only the .mp4 is checked on disk; if it is missing the .wmv name is tried unchecked, and
        // OpenVideoFromFile's result decides the return value.
        if (!System.IO.File.Exists(path))
            filename = videoName + ".wmv";

        if (mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, filename))
        {
            videoImage.gameObject.SetActive(true);
            // The image starts black and only IsPlaying turns it white, once playback is
            // confirmed.
            videoImage.color = Color.black;
            videoStartTime = Time.realtimeSinceStartup;
            return true;
        }
        return false;
    }

    public override void Stop()
    {
        mediaPlayer.Pause();
    }

    public override void UpdateVolume()
    {
        mediaPlayer.m_Volume = GlobalVariables.voiceVolume * FullscreenVideoPlayer.GlobalVolumeFactor;
        // While Control is null, only the stored volume is updated.
        if (mediaPlayer.Control != null)
            mediaPlayer.Control.SetVolume(mediaPlayer.m_Volume);
    }

    public override bool IsPlaying
    {
        get {
            // For 0.25 s after opening, the video counts as playing whatever the control reports,
            // so a poller does not treat a not-yet-started video as finished; started at 10.0, a
            // check at 10.2 returns true.
            if (mediaPlayer.Control != null && (Time.realtimeSinceStartup - videoStartTime) <= 0.25f)
            {
                return true;
            }

            bool isPlaying = mediaPlayer.Control != null 
                && (mediaPlayer.Control.IsPlaying() || mediaPlayer.Control.IsBuffering())
                && !mediaPlayer.Control.IsFinished();
            videoImage.color = isPlaying ? Color.white : Color.black;
            return isPlaying;
        }
    }

    public override float PlaybackTime
    {
        get
        {
            return (mediaPlayer.Control != null) ? mediaPlayer.Control.GetCurrentTimeMs() / 1000f : 0f;
        }
    }

    void OnDisable()
    {
        mediaPlayer.CloseVideo();
    }

}
