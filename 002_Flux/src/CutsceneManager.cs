/*
 * Plays fullscreen videos one after another, picking a platform player and switching to a fallback
 * player when the first will not start a video. PlayVideos and QueueVideo fill a queue, and Update
 * starts the next entry whenever the current player stops, reporting the end through
 * OnVideoComplete. A two-press skip runs on the Menu action, with an on-screen message that fades
 * out after three seconds. Each video that starts also triggers a matching localized dialog, which
 * is stopped again when that video ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class CutsceneManager : SceneManagerResource<CutsceneManager> {

	#region Static Functions

	/// <summary>
	/// The editor platforms are not in this list, so inside the editor the OSX player is chosen.
	/// </summary>
	private static bool IsOnWindowsPlatform() {
		switch (Application.platform) {
		case RuntimePlatform.WSAPlayerX86:
		case RuntimePlatform.WSAPlayerX64:
		case RuntimePlatform.WSAPlayerARM:
		case RuntimePlatform.WindowsPlayer:
			return true;
		default:
			return false;
		}
	}

	#endregion
	
	#region Serialized Fields

	public AudioListener listener;
	public Canvas parentCanvas;
    public Image fadeImage;
    public CanvasGroup skipMessage;
	public ButtonFlash skipFlash;
	public Text playbackTimeText;
	public bool showPlaybackTime;

	public FullscreenVideoPlayer windowsPlayer;
	public FullscreenVideoPlayer windowsEditorPlayer;
	public FullscreenVideoPlayer osxPlayer;
	public FullscreenVideoPlayer osxEditorPlayer;
    public FullscreenVideoPlayer xboxPlayer;
	public FullscreenVideoPlayer ps4Player;
	public FullscreenVideoPlayer switchPlayer;
	public FullscreenVideoPlayer fallbackPlayer;
    public string skipSoundName = string.Empty;

	#endregion

	#region Public Members

	public Action<string, bool> OnVideoComplete;
	public Action<string> OnVideoPlaying;

	#endregion

	#region Private Members

	private bool _isPlaying;
	private bool _waitToSkip;
	private bool _canSkip = true;
	private bool _isOutro;
	private float _waitToSkipTime;
	private string _videoName = string.Empty;
	private FullscreenVideoPlayer currentPlayer;
	private List<string> videoQueue = new List<string>();

	private float _currentTime;

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Fades the screen in from fully covered to clear over half a second, ignoring the time scale.
	/// </summary>
	private void Start () {
		fadeImage.gameObject.SetActive(true);
		fadeImage.SetAlpha(1f);
		LeanTween.value(gameObject, (float val) => {
			fadeImage.SetAlpha(val);
		}, 1f, 0f, 0.5f).setIgnoreTimeScale(true);
    }

	#endregion

	#region Video Playback

	/// <summary>
	/// Replaces the queue and pops entries until one starts; the rest stay queued for Update. For
	/// example, with a, b and c, if a fails and b starts, then only c is left. Returns false for an
	/// empty array or when none starts.
	/// </summary>
	public bool PlayVideos(string[] videoNames) {
		videoQueue.Clear();

		for (int i = 0; i < videoNames.Length; i++) {
			videoQueue.Add(videoNames[i]);
		}

		while (videoQueue.Count > 0) {
			string nextVideo = videoQueue[0];
			videoQueue.RemoveAt(0);
			if (PlayVideo(nextVideo)) {
				return true;
			}
		}

		return false;
	}

	public bool PlayVideo(string videoName, bool allowFallback = true) {
		if (SingletonResource<MenuMusicManager>.Exists)
			SingletonResource<MenuMusicManager>.Destroy();

		Debug.Log("Loading movie " + videoName);

		_videoName = videoName;
		currentPlayer = IsOnWindowsPlatform() ? windowsPlayer : osxPlayer;

		bool lowQuality = Screen.width <= 1280 || Screen.height <= 720 || GlobalVariables.textureQuality != GameOption.High;

		if (GlobalVariables.forceHighQualityVideo) {
			lowQuality = false;
		}

		Debug.Log("Low quality video mode: " + lowQuality);

		// With no player assigned, play stays false and _isPlaying is left as it was.
		bool play = false;
		if (currentPlayer != null) {
			if (!currentPlayer.gameObject.activeSelf) {
				currentPlayer.gameObject.SetActive (true);
			}

			string actualPath = videoName;
			Debug.Log ("Trying to play \"" + actualPath + "\"");
			bool started = currentPlayer.PlayVideo(actualPath);
			// The fallback player stays as currentPlayer, so the videos still queued also play on
			// it.
			if (!started && allowFallback) {
				// Use fallback player if the other one won't play the video
				currentPlayer.gameObject.SetActive(false);
				currentPlayer = fallbackPlayer;

				if (!currentPlayer.gameObject.activeSelf) {
					currentPlayer.gameObject.SetActive(true);
				}

				play = currentPlayer.PlayVideo(actualPath);

				Debug.LogWarning("Failed to play video with normal player; falling back to unity player");
			} else {
				play = started;
			}

			if (play) {
				NotifyVideoPlaying(_videoName);
				// Skip input opens one frame later, through the coroutine.
				if (_canSkip) {
					StartCoroutine(DelayedEnableSkip());
				}
			}

			_isPlaying = play;
		}

		return play;
	}

	public void QueueVideo(string videoName) {
		videoQueue.Add(videoName);
	}

	/// <summary>
	/// Returns true whenever the level lists any video, even if none of them starts.
	/// </summary>
	public bool PlayLevelVideo(bool isOutro) {
		_isOutro = isOutro;
		string[] videos = _isOutro ? GlobalVariables.CurrentLevelInfo.outroVideos : GlobalVariables.CurrentLevelInfo.introVideos;
		if (videos.Length <= 0) {
			return false;
		}

		PlayVideos(videos);
		return true;
	}

	/// <summary>
	/// Reports the stop as a skip, so OnVideoComplete receives true.
	/// </summary>
	public void StopAll() {
		if (SceneManagerResource<DialogSystem>.Exists) {
			if (SceneManagerResource<DialogSystem>.Instance.CurrentDialog != null) {
				SceneManagerResource<DialogSystem>.Instance.StopDialog();
			}
		}

		if (currentPlayer != null) {
			currentPlayer.Stop();
		}

		_isPlaying = false;
		NotifyVideoStopped(_videoName, true);
	}

	#endregion

	#region Public Properties

	public bool IsOutro {
		get {
			return _isOutro;
		}
	}

	public bool IsPlaying {
		get {
			return _isPlaying;
		}
	}

	/// <summary>
	/// The getter reports only whether a listener is assigned, not whether it is enabled; the
	/// setter needs one assigned.
	/// </summary>
	public bool ListenerActive {
		get {
			return listener != null;
		}
		set {
			listener.enabled = value;
		}
	}

	/// <summary>
	/// The skip message is only shown or hidden while this object is active.
	/// </summary>
	public bool CanSkip {
		get {
			return _canSkip;
		}
		set {
			_canSkip = value;

			if (gameObject.activeSelf) {
				skipMessage.gameObject.SetActive(value);
			}
		}
	}

	public FullscreenVideoPlayer CurrentPlayer {
		get {
			return currentPlayer;
		}
	}

	#endregion

	#region Input

	/// <summary>
	/// The skip window counts down in unscaled time and the message fades over its last half
	/// second; for example, with 0.25 s left the alpha is 0.5.
	/// </summary>
	private void Update() {
		if (skipMessage != null && _waitToSkip) {
			_waitToSkipTime -= Time.unscaledDeltaTime;
			if (_waitToSkipTime <= 0f) {
				_waitToSkip = false;
				_waitToSkipTime = 0f;
				skipMessage.alpha = 0f;
			} else if (_waitToSkipTime <= 0.5f) {
				skipMessage.alpha = Mathf.Clamp01(_waitToSkipTime / 0.5f);
			}
		}

		// Playback time and end detection pause while a loading screen exists.
		if (_isPlaying && !SceneManagerResource<LoadingScreen>.Exists) {
			_currentTime += Time.unscaledDeltaTime;
			if (showPlaybackTime) {
				if (!playbackTimeText.gameObject.activeSelf) {
					playbackTimeText.gameObject.SetActive(true);
				}
				playbackTimeText.text = _currentTime.ToString("N1");
			}

			// When a queued video fails to start, _isPlaying stays true, so the next frame moves
			// on to the following entry.
			if (currentPlayer == null || !currentPlayer.IsPlaying) {
				if (currentPlayer != null && videoQueue.Count > 0) {
					_videoName = videoQueue[0];
					videoQueue.RemoveAt(0);
					if (currentPlayer.PlayVideo(_videoName)) {
						NotifyVideoPlaying(_videoName);
					}
				} else {
					_isPlaying = false;
					NotifyVideoStopped(_videoName, false);
				}
			} else if (_canSkip && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu, false)) {
				// A press inside the open window skips the video; a press outside it only opens
				// the window and shows the message.
				if (_waitToSkip) {
					if (SceneManagerResource<DialogSystem>.Exists) {
						if (SceneManagerResource<DialogSystem>.Instance.CurrentDialog != null) {
							SceneManagerResource<DialogSystem>.Instance.StopDialog();
                        }
                    }

                    if (skipFlash != null) {
                        skipFlash.Flash();
                    }

					if (!string.IsNullOrEmpty(skipSoundName)) {
						MasterAudio.PlaySound(skipSoundName, 1f);
						VibrationManager.Instance.PlayVibration(VibrationType.MediumClick);
					}

					if (currentPlayer != null) {
						currentPlayer.Stop();
					}

					// With videos still queued, they are handed to the video scene through the
					// global queue, and this component is disabled so it stops updating;
					// OnVideoComplete is not raised on this path.
					if (videoQueue.Count > 0) {
						GlobalVariables.videoPlaybackQueue.Clear();
						GlobalVariables.videoPlaybackQueue.AddRange(videoQueue);
						enabled = false;
						UnityEngine.SceneManagement.SceneManager.LoadScene(GlobalConstants.VideoScene);
					} else {
						_isPlaying = false;
						NotifyVideoStopped(_videoName, true);
					}
				} else {
					_waitToSkip = true;
					_waitToSkipTime = 3f;
					skipMessage.alpha = 1f;
                }
			}
		}
    }

    #endregion

    #region Events

    private void NotifyVideoPlaying(string name) {
		Debug.Log("Playing video: " + name);

		// The dialog for a video is "Video_" plus the video name, which FindDialog looks up as
		// "LOC_Video_..."; NotifyVideoStopped compares with that name so that it stops only that dialog.
		StartCoroutine(TriggerDialog("Video_" + name));

		if (OnVideoPlaying != null) {
			OnVideoPlaying(name);
		}
	}

	/// <summary>
	/// StopAllCoroutines cancels a pending TriggerDialog or DelayedEnableSkip, so neither runs
	/// after the video ends.
	/// </summary>
	private void NotifyVideoStopped(string name, bool skipped) {
		string dialogName = "LOC_Video_" + name;
		if (SceneManagerResource<DialogSystem>.Exists) {
            if (SceneManagerResource<DialogSystem>.Instance.CurrentDialog != null) {
                if (SceneManagerResource<DialogSystem>.Instance.CurrentDialog.name == dialogName) {
                    SceneManagerResource<DialogSystem>.Instance.StopDialog();
                }
            }
		}

		StopAllCoroutines();
		if (OnVideoComplete != null) {
			OnVideoComplete(name, skipped);
		}
	}

	#endregion

	#region Dialog

	/// <summary>
	/// Waits until the player reports playing, plus one more frame, and plays the dialog only if
	/// playback has not already stopped.
	/// </summary>
	private IEnumerator TriggerDialog(string dialogName) {
		while (currentPlayer == null || !currentPlayer.IsPlaying) {
			yield return null;
		}

		yield return null;
		if (_isPlaying) {
			SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogName);
		}
    }

    #endregion

    /// <summary>
    /// Opens the three-second skip window as soon as a video starts, so a single Menu press during
    /// that time skips it.
    /// </summary>
    private IEnumerator DelayedEnableSkip() {
        yield return null;
        _waitToSkip = true;
        _waitToSkipTime = 3f;
        skipMessage.gameObject.SetActive(true);
        skipMessage.alpha = 1f;
    }
}
