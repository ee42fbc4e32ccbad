// Stand-in for Unity's AnimationCurve: keys joined by cubic Hermite segments (each key's tangents),
// wrapped before the first and after the last key by preWrapMode/postWrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => m_Keys.Count;

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// When timeStart equals timeEnd this still builds two keys at the same time, so
			// Evaluate at that time returns valueEnd; Unity instead returns a curve with one key,
			// which always evaluates to valueStart.
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (n == 1)
			{
				return m_Keys[0].value;
			}
			float start = m_Keys[0].time, end = m_Keys[n - 1].time, span = end - start;
			if (time < start || time > end)
			{
				WrapMode mode = time < start ? preWrapMode : postWrapMode;
				if (mode == WrapMode.Loop && span > 0f)
				{
					time = start + Mathf.Repeat(time - start, span);
				}
				else if (mode == WrapMode.PingPong && span > 0f)
				{
					time = start + Mathf.PingPong(time - start, span);
				}
				else
				{
					return time < start ? m_Keys[0].value : m_Keys[n - 1].value;
				}
			}
			int i = 0;
			while (i < n - 2 && time > m_Keys[i + 1].time) i++;
			Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
