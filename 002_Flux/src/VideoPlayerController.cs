/*
 * Drives a video-only scene. On start it resets the cursor, pause flag and time scale, then plays
 * either the forced video or the queued global videos through the cutscene manager. It waits for
 * playback to end and loads the next scene, chosen in this order: forcedSceneToLoad, then the
 * global next-scene variable, then the menu scene. With nothing to play, it logs an error and
 * moves on after a short delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

/// <summary>
/// Video Player Controller. Plays videos and then loads next scene
/// </summary>

public class VideoPlayerController : MonoBehaviour 
{    
    public string forcedVideoName = string.Empty;

    public string forcedSceneToLoad = string.Empty;

    IEnumerator Start()
    {
        // Start out by making sure the static dialogsystem is loaded
        SceneManagerResource<DialogSystem>.Instance.Init(string.Empty);

        GameObject cursorData = Resources.Load<GameObject>("CursorPrefabData");

        if (cursorData != null)
            Cursor.SetCursor(cursorData.GetComponent<CursorPrefabData>().mainMenuCursor, Vector2.zero, CursorMode.Auto);

        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;

        GlobalVariables.pauseMenuActive = false;

        // Ensure some sort of timescale
        Time.timeScale = 1.0f;

        // A forced name alone is enough to play, even when the queue is empty; the queue is then
        // ignored.
        if (GlobalVariables.videoPlaybackQueue.Count > 0 || !string.IsNullOrEmpty(forcedVideoName))
            StartCoroutine(DelayedStartVideos());
        else
        {
            Debug.LogError("No video set for playback!");                        

            yield return new WaitForSeconds(0.5f); // Temporary solution to black transition video

            LoadNextScene();
        }
    }

    void OnDestroy()
    {
    }

    void LoadNextScene()
    {
        // Priority is the forced scene, then the global next scene, then the main menu, all with
        // the same fade-to-load-screen style.
        if (!string.IsNullOrEmpty(forcedSceneToLoad))
            SceneManagerResource<LoadingScreen>.Instance.LoadLevel(forcedSceneToLoad, LoadingScreen.Style.FadeToLoadScreen, 1.0f, false, false, null);
        else if (!string.IsNullOrEmpty(GlobalVariables.videoPlaybackNextScene))
            SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.videoPlaybackNextScene, LoadingScreen.Style.FadeToLoadScreen, 1.0f, false, false, null);
        else
            SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MenuScene, LoadingScreen.Style.FadeToLoadScreen, 1.0f, false, false, null);
    }

    string GetNextScene()
    {        
        if (!string.IsNullOrEmpty(forcedSceneToLoad))
            return forcedSceneToLoad;
        if (!string.IsNullOrEmpty(GlobalVariables.videoPlaybackNextScene))
            return GlobalVariables.videoPlaybackNextScene;

        return GlobalConstants.MenuScene;
    }

    IEnumerator DelayedStartVideos()
    {        
        // The minimum time before leaving is 0.65 + 0.5 + 0.25 = 1.4 s when nothing plays, or 0.65
        // + 3.0 + 0.25 = 3.9 s when playback started.
        yield return new WaitForSeconds(0.65f);

        SceneManagerResource<CutsceneManager>.Instance.ListenerActive = false;

        bool videoIsPlaying = false;

        if (!string.IsNullOrEmpty(forcedVideoName))
            videoIsPlaying = SceneManagerResource<CutsceneManager>.Instance.PlayVideo(forcedVideoName, true);
        else
            videoIsPlaying = SceneManagerResource<CutsceneManager>.Instance.PlayVideos(GlobalVariables.videoPlaybackQueue.ToArray());

        // The queue is emptied whether or not playback started, so a later visit to this scene
        // does not replay the same videos.
        GlobalVariables.videoPlaybackQueue.Clear();

        if (videoIsPlaying)
            yield return new WaitForSeconds(3.0f); // Wait for fade to black and a little extra before getting out of the level
        else
            yield return new WaitForSeconds(0.5f);

        // Polls once per frame until the cutscene manager reports playback finished, then adds a
        // short pause before leaving.
        while (SceneManagerResource<CutsceneManager>.Instance.IsPlaying)
            yield return null;

        yield return new WaitForSeconds(0.25f); // Temporary solution to black transition video

        LoadNextScene();
    }
}
