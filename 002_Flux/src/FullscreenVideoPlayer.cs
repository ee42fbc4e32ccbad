/*
 * Base class for fullscreen video players: its virtual members are no-op defaults for subclasses
 * to override, and a PlaybackTime of -1 marks that no time is available. The protected notify
 * helpers raise the completion and error callbacks only when a listener is set. GlobalVolumeFactor
 * is shared by all players.
 */
using UnityEngine;
using System;

public class FullscreenVideoPlayer : MonoBehaviour
{
    public static float GlobalVolumeFactor = 1f;

    public Action OnVideoComplete;
    public Action<string> OnVideoError;

    public virtual bool PlayVideo(string videoName)
    {
        return false;
    }

    public virtual void Stop()
    {
    }

    public virtual void UpdateVolume()
    {
    }

    public virtual bool IsPlaying
    {
        get { return false; }
    }

    public virtual float PlaybackTime
    {
        get { return -1f; }
    }

    protected void NotifyVideoComplete()
    {
        if (OnVideoComplete != null)
            OnVideoComplete();
    }

    protected void NotifyVideoError(string msg)
    {
        if (OnVideoError != null)
            OnVideoError(msg);
    }

}
