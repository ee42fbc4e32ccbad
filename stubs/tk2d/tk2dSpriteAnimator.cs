// Stand-in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip): plays clips frame by frame
// at ClipFps on the game clock, shows each frame's sprite, and raises AnimationCompleted when a clip that does not loop ends.
using System;
using UnityEngine;

/// <summary>
/// Play resets the clip's time, frame and fps and shows frame 0. LateUpdate turns elapsed game time
/// times ClipFps into a frame index, wrapping for Loop and holding the last frame for Once.
/// ShowFrame sets the sprite only when the frame changes.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationFrame
{
	public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	/// <summary>
	/// Only Loop and Once exist here; 2D Toolkit also has further wrap modes such as PingPong and
	/// Single.
	/// </summary>
	public enum WrapMode
	{
		Loop, Once
	}

	public string name;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
	public WrapMode wrapMode;
}

/// <summary>A library of clips found by name.</summary>
public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		foreach (tk2dSpriteAnimationClip clip in clips)
		{
			if (clip != null && clip.name == name)
				return clip;
		}
		return null;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public bool playAutomatically;
	/// <summary>When above 0, the animator advances only once this much time has gathered, by all of it.</summary>
	public float limitedUpdateTime = -1f;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	private tk2dSpriteAnimationClip currentClip;
	private float clipTime;
	private float clipFps;
	private int currentFrame = -1;
	private bool playing, paused;
	private float gatheredTime;

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null; }
	}

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return currentClip; }
	}

	public int CurrentFrame
	{
		get { return currentFrame < 0 ? 0 : currentFrame; }
	}

	public float ClipFps
	{
		get { return clipFps; }
		set { clipFps = value; }
	}

	public bool Playing
	{
		get { return playing && !paused; }
	}

	public bool IsPlaying(string name)
	{
		return Playing && currentClip != null && currentClip.name == name;
	}

	void Start()
	{
		if (playAutomatically)
			Play();
	}

	public void Play()
	{
		if (currentClip == null)
			Play(DefaultClip);
		else if (!Playing)
			Play(currentClip);
	}

	public void Play(string name)
	{
		Play(Library == null ? null : Library.GetClipByName(name));
	}

	private void Play(tk2dSpriteAnimationClip clip)
	{
		if (clip == null)
			return;
		currentClip = clip;
		clipFps = clip.fps;
		clipTime = 0;
		currentFrame = -1;
		playing = true;
		paused = false;
		ShowFrame(0);
	}

	/// <summary>Plays the current (or default) clip from clipStartTime seconds.</summary>
	public void PlayFrom(float clipStartTime)
	{
		Play(currentClip ?? DefaultClip);
		if (currentClip != null)
			clipTime = clipStartTime * clipFps;
		ShowFrame((int)clipTime);
	}

	public void PlayFromFrame(int frame)
	{
		Play(currentClip ?? DefaultClip);
		clipTime = frame;
		ShowFrame(frame);
	}

	public void Stop()
	{
		playing = false;
	}

	public void StopAndResetFrame()
	{
		Stop();
		clipTime = 0;
		ShowFrame(0);
	}

	public void Pause()
	{
		paused = true;
	}

	public void SetFrame(int frame)
	{
		clipTime = frame;
		ShowFrame(frame);
	}

	void LateUpdate()
	{
		if (!Playing)
			return;
		float deltaTime = Time.deltaTime;
		if (limitedUpdateTime > 0)
		{
			gatheredTime += deltaTime;
			if (gatheredTime < limitedUpdateTime)
				return;
			deltaTime = gatheredTime;
		}
		gatheredTime = 0;
		clipTime += deltaTime * clipFps;
		int frameCount = currentClip.frames.Length;
		if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop || frameCount == 0)
		{
			ShowFrame(frameCount == 0 ? 0 : (int)clipTime % frameCount);
			return;
		}
		if ((int)clipTime < frameCount)
		{
			ShowFrame((int)clipTime);
			return;
		}
		ShowFrame(frameCount - 1);
		playing = false;
		if (AnimationCompleted != null)
			AnimationCompleted(this, currentClip);
	}

	private void ShowFrame(int frame)
	{
		if (currentClip == null || currentClip.frames.Length == 0)
			return;
		frame = Mathf.Clamp(frame, 0, currentClip.frames.Length - 1);
		if (frame == currentFrame)
			return;
		currentFrame = frame;
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		if (sprite != null && currentClip.frames[frame] != null)
			sprite.SetSprite(currentClip.frames[frame].spriteId);
	}
}
