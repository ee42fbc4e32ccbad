// Stand-in for the Flux cutscene editor's tweens: FTweenEvent<T> applies a from/to tween over its event, FEasing eases it.
using System;
using UnityEngine;

namespace Flux
{
	/// <summary>
	/// This stub has just two easing curves, where Flux's FEasingType offers many more.
	/// </summary>
	public enum FEasingType
	{
		Linear,
		EaseInOutQuad
	}

	public static class FEasing
	{
		public static float Tween(float from, float to, float t, FEasingType easingType)
		{
			t = Mathf.Clamp01(t);
			if (easingType == FEasingType.EaseInOutQuad)
			{
				t = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			}
			return from + (to - from) * t;
		}
	}

	[Serializable]
	public abstract class FTween<T>
	{
		[SerializeField]
		protected T _from;
		[SerializeField]
		protected T _to;
		[SerializeField]
		protected FEasingType _easingType = FEasingType.Linear;

		protected FTween(T from, T to)
		{
			_from = from;
			_to = to;
		}

		public abstract T GetValue(float t);

		protected float Ease(float from, float to, float t)
		{
			return FEasing.Tween(from, to, t, _easingType);
		}
	}

	[Serializable]
	public class FTweenFloat : FTween<float>
	{
		public FTweenFloat(float from, float to) : base(from, to)
		{
		}

		public override float GetValue(float t)
		{
			return Ease(_from, _to, t);
		}
	}

	[Serializable]
	public class FTweenColor : FTween<Color>
	{
		public FTweenColor(Color from, Color to) : base(from, to)
		{
		}

		public override Color GetValue(float t)
		{
			return new Color(Ease(_from.r, _to.r, t), Ease(_from.g, _to.g, t), Ease(_from.b, _to.b, t), Ease(_from.a, _to.a, t));
		}
	}

	[Serializable]
	public class FTweenVector4 : FTween<Vector4>
	{
		public FTweenVector4(Vector4 from, Vector4 to) : base(from, to)
		{
		}

		public override Vector4 GetValue(float t)
		{
			return new Vector4(Ease(_from.x, _to.x, t), Ease(_from.y, _to.y, t), Ease(_from.z, _to.z, t), Ease(_from.w, _to.w, t));
		}
	}

	/// <summary>
	/// An event that runs _tween from 0 at its start to 1 at its end through ApplyProperty.
	/// </summary>
	public abstract class FTweenEvent<T> : FEvent where T : class
	{
		[SerializeField]
		protected T _tween;

		protected override void OnTrigger(float timeSinceTrigger)
		{
			OnUpdateEvent(timeSinceTrigger);
		}

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			ApplyProperty(LengthTime > 0f ? timeSinceTrigger / LengthTime : 1f);
		}

		protected override void OnFinish()
		{
			ApplyProperty(1f);
		}

		protected abstract void ApplyProperty(float t);
	}
}
