using UnityEngine;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

/// <summary>
/// Plays the menu's accept, back and selection sounds. A change of the selected object plays the
/// select sound by itself, unless a caller has blocked menu sounds for the frames in which it
/// moves the selection from code.
/// </summary>
public class MainMenuSoundManager : MonoBehaviour
{
	public string acceptSoundName = string.Empty;
	public string backSoundName = string.Empty;
	public string selectSoundName = string.Empty;

	private GameObject lastSelected;

	// Sounds are blocked while Time.frameCount is below this frame.
	private int blockedUntilFrame;

	public static MainMenuSoundManager Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private bool IsBlocked
	{
		get { return Time.frameCount < blockedUntilFrame; }
	}

	public void PlayAccept(bool vibrate = true)
	{
		Play(acceptSoundName, vibrate ? VibrationType.MediumClick : (VibrationType?)null);
	}

	public void PlayBack(bool vibrate = true)
	{
		Play(backSoundName, vibrate ? VibrationType.MediumClick : (VibrationType?)null);
	}

	/// <summary>
	/// Silences every menu sound for the rest of this frame.
	/// </summary>
	public void NotifyBlockForOneFrame()
	{
		NotifyBlockForFrameCount(1);
	}

	/// <summary>
	/// Silences every menu sound for this frame and the next count - 1 frames.
	/// </summary>
	public void NotifyBlockForFrameCount(int count)
	{
		blockedUntilFrame = Mathf.Max(blockedUntilFrame, Time.frameCount + count);
	}

	private void LateUpdate()
	{
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		if (selected != lastSelected)
		{
			lastSelected = selected;
			if (selected != null)
			{
				Play(selectSoundName, VibrationType.SoftClick);
			}
		}
	}

	private void Play(string soundName, VibrationType? vibration)
	{
		if (IsBlocked || string.IsNullOrEmpty(soundName))
		{
			return;
		}
		MasterAudio.PlaySoundAndForget(soundName);
		if (vibration.HasValue)
		{
			Singleton<VibrationManager>.Instance.PlayVibration(vibration.Value, VibrationMask.LAST_ACTIVE);
		}
	}
}
