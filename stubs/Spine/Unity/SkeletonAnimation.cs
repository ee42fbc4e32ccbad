// Stand-in for Spine-Unity's SkeletonAnimation: each frame advances its AnimationState and poses the skeleton.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		public AnimationState state;
		public float timeScale = 1;
		public bool loop;
		/// <summary>When above 0, the skeleton advances only once this much time has gathered, by all of it.</summary>
		public float limitedUpdateTime = -1f;
		public event SkeletonRendererDelegate OnPreUpdate;
		public event SkeletonRendererDelegate UpdateComplete;
		[SerializeField]
		private string _animationName;
		private float gatheredTime;

		/// <summary>Track 0's animation; setting it plays the animation (loop as set), an empty name clears the track.</summary>
		public string AnimationName
		{
			get
			{
				TrackEntry entry = state == null ? null : state.GetCurrent(0);
				return entry == null ? _animationName : entry.Animation.Name;
			}
			set
			{
				_animationName = value;
				if (state == null)
					return;
				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		protected override void Initialize(SkeletonData data)
		{
			state = new AnimationState(data);
			if (!string.IsNullOrEmpty(_animationName))
				state.SetAnimation(0, _animationName, loop);
		}

		public virtual void Update()
		{
			if (!valid || !updatesEnabled)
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
			UpdateSkeleton(deltaTime);
		}

		public virtual void UpdateSkeleton(float deltaTime)
		{
			if (!valid)
				return;
			deltaTime *= timeScale;
			if (OnPreUpdate != null)
				OnPreUpdate(this);
			skeleton.Update(deltaTime);
			state.Update(deltaTime);
			state.Apply(skeleton);
			skeleton.UpdateWorldTransform();
			if (UpdateComplete != null)
				UpdateComplete(this);
		}
	}
}
