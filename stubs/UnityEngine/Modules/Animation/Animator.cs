// Stand-in for Unity's Animator and legacy Animation (no animation engine): the state asked for,
// parameters and clips are held; a legacy clip plays for its length on the scaled clock.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public sealed class AnimationEvent
	{
		public float time;
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		string stateName;   // the state last asked for by Play
		bool playingBack;

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			this.stateName = stateName;
			playingBack = true;
		}

		public void StopPlayback() { playingBack = false; }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		string playingName;
		float playStart;

		public AnimationClip clip;
		public WrapMode wrapMode;

		AnimationClip Find(string name) => clips.TryGetValue(name, out AnimationClip c) ? c : clip != null && clip.name == name ? clip : null;

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			if (Find(animation) == null) return false;
			playingName = animation;
			playStart = Time.time;
			return true;
		}

		public bool Play() => clip != null && Play(clip.name);

		public void Stop() { playingName = null; }

		public bool IsPlaying(string name)
		{
			AnimationClip c = playingName == name ? Find(name) : null;
			if (c == null) return false;
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : c.wrapMode;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
			if (Time.time - playStart < c.length) return true;
			playingName = null;
			return false;
		}
	}
}
