// Stand-in for the LeanTween tweening library: tweens values, transforms and callbacks on the engine clock, ticked by one hidden MonoBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	linear,
	easeOutQuad,
	easeInQuad,
	easeInOutQuad,
	easeInOutSine,
	easeOutQuint,
	easeOutBounce,
	punch
}

public class LeanTween
{
	/// <summary>
	/// Goes out to the end value and springs back to the start, settling at 0.
	/// </summary>
	public static AnimationCurve punch = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.125f, 1f), new Keyframe(0.375f, -0.5f),
		new Keyframe(0.625f, 0.25f), new Keyframe(0.875f, -0.125f), new Keyframe(1f, 0f));

	/// <summary>
	/// The list has no size limit here; LeanTween works from a fixed pool of tweens (400 by
	/// default) and reports when the pool runs out.
	/// </summary>
	private static readonly List<LTDescr> tweens = new List<LTDescr>();
	private static Runner runner;
	private static int lastId;

	private class Runner : MonoBehaviour
	{
		private void Update()
		{
			foreach (LTDescr tween in tweens.ToArray())
			{
				if (!tweens.Contains(tween))
				{
					continue;
				}
				if (tween.target == null)
				{
					tweens.Remove(tween);
				}
				else if (tween.Tick())
				{
					tweens.Remove(tween);
					if (tween.onComplete != null)
					{
						tween.onComplete();
					}
				}
			}
		}
	}

	private static LTDescr Add(GameObject target, float time, Action start, Action<float> apply)
	{
		if (runner == null)
		{
			tweens.Clear();
			GameObject go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		// The id here is a plain running count; LeanTween packs a slot index and a reuse counter
		// into its uniqueId.
		LTDescr tween = new LTDescr(target, time, start, apply, ++lastId);
		tweens.Add(tween);
		return tween;
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	/// <summary>
	/// The callback gets the object given to setOnUpdateParam too.
	/// </summary>
	public static LTDescr value(GameObject gameObject, Action<float, object> callOnUpdate, float from, float to, float time)
	{
		LTDescr tween = null;
		tween = Add(gameObject, time, null, r => callOnUpdate(from + (to - from) * r, tween.onUpdateParam));
		return tween;
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		return Add(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
	{
		return Add(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		Vector3 from = Vector3.zero;
		return Add(gameObject, time, () => from = t.position, r => t.position = from + (to - from) * r);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		Vector3 from = Vector3.zero;
		return Add(gameObject, time, () => from = t.localPosition, r => t.localPosition = from + (to - from) * r);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		float from = 0f;
		return Add(gameObject, time, () => from = t.localPosition.x, r =>
		{
			Vector3 p = t.localPosition;
			p.x = from + (to - from) * r;
			t.localPosition = p;
		});
	}

	/// <summary>
	/// Moves along a Catmull-Rom spline through path[1]..path[n-2]; the first and last points only
	/// shape its ends.
	/// </summary>
	public static LTDescr moveSpline(GameObject gameObject, Vector3[] path, float time)
	{
		Transform t = gameObject.transform;
		Vector3[] pts = (Vector3[])path.Clone();
		return Add(gameObject, time, null, r =>
		{
			int segments = pts.Length - 3;
			// Each segment gets an equal share of the time, whatever its length; LeanTween's
			// spline moves at constant speed along the curve by default.
			float f = Mathf.Clamp01(r) * segments;
			int i = Mathf.Min((int)f, segments - 1);
			float u = f - i;
			Vector3 p0 = pts[i], p1 = pts[i + 1], p2 = pts[i + 2], p3 = pts[i + 3];
			t.position = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
		});
	}

	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		Vector3 from = Vector3.zero;
		// Angles are blended as plain numbers, so 350 to 10 turns back 340 degrees; LeanTween
		// picks the nearer way round for each axis.
		return Add(gameObject, time, () => from = t.eulerAngles, r => t.eulerAngles = from + (to - from) * r);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		Vector3 from = Vector3.zero;
		return Add(gameObject, time, () => from = t.localScale, r => t.localScale = from + (to - from) * r);
	}

	public static void cancel(GameObject gameObject)
	{
		tweens.RemoveAll(tween => tween.target == gameObject);
	}

	public static void cancel(int uniqueId)
	{
		tweens.RemoveAll(tween => tween.uniqueId == uniqueId);
	}

	public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete)
	{
		LTDescr found = tweens.Find(tween => tween.uniqueId == uniqueId && tween.target == gameObject);
		if (found != null)
		{
			tweens.Remove(found);
			if (callOnComplete && found.onComplete != null)
			{
				found.onComplete();
			}
		}
	}
}

/// <summary>
/// One running tween; its setters return it so calls can be chained.
/// </summary>
public class LTDescr
{
	public int uniqueId;
	internal readonly GameObject target;
	internal Action onComplete;
	internal object onUpdateParam;
	private readonly float time;
	private readonly Action start;
	private readonly Action<float> apply;
	private float delay;
	private float passed;
	private bool started;
	private bool ignoreTimeScale;
	private LeanTweenType easeType = LeanTweenType.linear;
	private AnimationCurve easeCurve;

	internal LTDescr(GameObject target, float time, Action start, Action<float> apply, int uniqueId)
	{
		this.target = target;
		this.time = time;
		this.start = start;
		this.apply = apply;
		this.uniqueId = uniqueId;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		this.easeType = easeType;
		easeCurve = easeType == LeanTweenType.punch ? LeanTween.punch : null;
		return this;
	}

	public LTDescr setEase(AnimationCurve easeCurve)
	{
		this.easeCurve = easeCurve;
		return this;
	}

	public LTDescr setEasePunch()
	{
		return setEase(LeanTweenType.punch);
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setIgnoreTimeScale(bool ignoreTimeScale)
	{
		this.ignoreTimeScale = ignoreTimeScale;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnUpdateParam(object onUpdateParam)
	{
		this.onUpdateParam = onUpdateParam;
		return this;
	}

	/// <summary>
	/// Advances one frame; true once the tween has reached its end.
	/// </summary>
	internal bool Tick()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f)
			{
				return false;
			}
			dt = -delay;
		}
		if (!started)
		{
			started = true;
			if (start != null)
			{
				start();
			}
		}
		passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		apply(Ease(ratio));
		return ratio >= 1f;
	}

	private float Ease(float t)
	{
		if (easeCurve != null)
		{
			return easeCurve.Evaluate(t);
		}
		switch (easeType)
		{
			case LeanTweenType.easeOutQuad:
				return t * (2f - t);
			case LeanTweenType.easeInQuad:
				return t * t;
			case LeanTweenType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case LeanTweenType.easeInOutSine:
				return 0.5f - 0.5f * Mathf.Cos(Mathf.PI * t);
			case LeanTweenType.easeOutQuint:
				return 1f - Mathf.Pow(1f - t, 5f);
			case LeanTweenType.easeOutBounce:
				return Bounce(t);
			default:
				return t;
		}
	}

	private static float Bounce(float t)
	{
		// Four falling arcs of shrinking height, each a parabola reaching 1 at its ends.
		const float k = 7.5625f;
		if (t < 1f / 2.75f)
		{
			return k * t * t;
		}
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return k * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return k * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}
}

/// <summary>
/// LeanTween's test harness; no tests run here.
/// </summary>
public static class LeanTest
{
	public static bool testsFinished;

	public static string formatB(string str)
	{
		return "<b>" + str + "</b>";
	}

	public static void overview()
	{
		Debug.Log("LeanTest: no tests run");
	}
}
