using UnityEngine;

/// <summary>
/// Attract mode: after idleTime seconds of real time without input the video player is shown and
/// plays the idle video; any input, or the video ending, hides it and starts the count again.
/// While the player's object is active the menus ignore input.
/// </summary>
public class MainMenuIdleVideo : MonoBehaviour
{
	public FullscreenVideoPlayer videoPlayer;
	public string videoName = string.Empty;
	public float idleTime = 60f;

	private float idleTimer;

	private void Start()
	{
		if (videoPlayer != null)
		{
			videoPlayer.gameObject.SetActive(false);
		}
	}

	public void ResetTimer()
	{
		idleTimer = 0f;
	}

	private void Update()
	{
		if (videoPlayer == null)
		{
			return;
		}
		if (videoPlayer.gameObject.activeSelf)
		{
			if (Input.anyKey)
			{
				StopVideo();
			}
			return;
		}
		if (Input.anyKey)
		{
			ResetTimer();
			return;
		}
		idleTimer += Time.unscaledDeltaTime;
		if (idleTimer >= idleTime && !string.IsNullOrEmpty(videoName))
		{
			videoPlayer.gameObject.SetActive(true);
			videoPlayer.OnVideoComplete = StopVideo;
			if (!videoPlayer.PlayVideo(videoName))
			{
				StopVideo();
			}
		}
	}

	private void StopVideo()
	{
		videoPlayer.Stop();
		videoPlayer.gameObject.SetActive(false);
		ResetTimer();
	}
}
