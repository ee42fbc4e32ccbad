/*
 * Plays an .ogv from StreamingAssets as a MovieTexture on a RawImage, with its audio on an
 * AudioSource. PlayVideo checks the file and starts the LoadVideo coroutine, returning before
 * loading ends. IsPlaying stays true while loading so pollers wait, then follows the texture's
 * state. Stop cancels loading and halts playback, and OnDisable drops the clip, the texture and
 * the loader.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class MovieTexturePlayer : FullscreenVideoPlayer
{
    public UnityEngine.UI.RawImage movieImage;
    public AudioSource movieAudio;

    MovieTexture _texture = null;
    WWW movieLoader = null;
    bool isLoading = false;
    Coroutine loadRoutine = null;

    public override bool PlayVideo(string videoName)
    {
        // The Uri supplies the local path that File.Exists needs; LoadVideo builds the same
        // address again for the WWW load.
        Uri fileURI = new Uri("file:///" + UnityEngine.Application.streamingAssetsPath + "/" + videoName + ".ogv");

        Debug.Log("Checking for file " + fileURI.LocalPath);
        if (!File.Exists(fileURI.LocalPath))
            return false;

        // The coroutine handle is kept so Stop can cancel the load.
        loadRoutine = StartCoroutine(LoadVideo(videoName));
        return true;
    }

    public override void Stop()
    {
        if (loadRoutine != null)
            StopCoroutine(loadRoutine);
        loadRoutine = null;
        isLoading = false;
        if (_texture != null)
            _texture.Stop();
        if (movieAudio != null)
            movieAudio.Stop();
    }

    public override bool IsPlaying
    {
        get { return isLoading || (_texture != null && _texture.isReadyToPlay && _texture.isPlaying); }
    }

    public override float PlaybackTime
    {
        // Time comes from the audio source, since the movie's audio clip plays there.
        get { return movieAudio != null ? movieAudio.time : -1f; }
    }

    void OnDisable()
    {
        if (movieAudio != null)
            movieAudio.clip = null;
        _texture = null;
        if (movieLoader != null)
            movieLoader.Dispose();
    }

    IEnumerator LoadVideo(string videoName)
    {
        isLoading = true;
        movieLoader = new WWW("file:///" + UnityEngine.Application.streamingAssetsPath + "/" + videoName + ".ogv");

        yield return movieLoader;

        _texture = movieLoader.movie;
        // If no movie loads, isLoading is cleared, so IsPlaying reports false.
        if (_texture != null)
        {
            Debug.Log("Loaded movie " + movieLoader.url);
            movieImage.texture = _texture;
            movieImage.transform.localScale = Vector3.one;
            // Playback waits one frame at a time until the texture can play.
            while (!_texture.isReadyToPlay)
            {
                yield return null;   // wait until movie is ready
            }

            _texture.Play();
            
            movieImage.gameObject.SetActive(true);
            movieImage.color = Color.white;

            // Audio starts right after the texture so both begin together; its volume is the voice
            // setting times the global factor.
            movieAudio.clip = _texture.audioClip;
            movieAudio.Play();
            movieAudio.volume = GlobalVariables.voiceVolume * FullscreenVideoPlayer.GlobalVolumeFactor;

            isLoading = false;

            // Once the movie plays, any menu music is faded out and removed.
            if (SingletonResource<MenuMusicManager>.Exists)
            {
                SingletonResource<MenuMusicManager>.Instance.FadeAndDestroy();
            }
        }
        else
        {
            isLoading = false;
        }
    }
}
