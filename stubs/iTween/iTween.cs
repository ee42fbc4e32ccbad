// Stand-in for the iTween tweening library: each tween is an iTween component on its target, ticking in Update, that moves, rotates, scales or passes a value with the named easing and calls onupdate/oncomplete.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each tween call adds its own iTween component to the target and records it in a static list.
/// Update waits out the delay, then reads the start and end values once in Begin. After that it
/// applies the eased ratio each frame until the tween kills itself, or flips direction for
/// ping-pong.
/// </summary>
public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only six of iTween's ease types exist here, and they are numbered in a different order from
	/// iTween's full enum.
	/// </summary>
	public enum EaseType
	{
		linear,
		easeOutQuad,
		easeInOutQuad,
		easeOutCirc,
		easeInOutCirc,
		easeInBack
	}

	/// <summary>
	/// There is no loop value here; iTween also has loop, which restarts the tween from its start.
	/// </summary>
	public enum LoopType
	{
		none,
		pingPong
	}

	private enum Kind
	{
		Move,
		Rotate,
		Scale,
		Value,
		PunchScale,
		PunchRotation
	}

	private static readonly List<iTween> running = new List<iTween>();

	private Kind kind;
	private Hashtable args;
	private string tweenName;
	private float time;
	private float delay;
	private float passed;
	private bool started;
	private bool isLocal;
	private bool ignoreTimeScale;
	private bool pingPong;
	private bool reverse;
	/// <summary>
	/// A tween without an easetype defaults to easeOutQuad here, or to linear for value and punch
	/// tweens, whereas iTween's default is easeOutExpo.
	/// </summary>
	private EaseType easeType = EaseType.easeOutQuad;
	private Vector3 from;
	private Vector3 to;
	private Vector3[] path;

	public static Hashtable Hash(params object[] args)
	{
		// An odd number of arguments silently drops the last one here, whereas iTween logs an
		// error and returns null.
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	/// <summary>
	/// Nothing to warm up here.
	/// </summary>
	public static void Init(GameObject target)
	{
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Rotate, args);
	}

	/// <summary>
	/// Jumps to the given rotation and turns back to the current one.
	/// </summary>
	public static void RotateFrom(GameObject target, Hashtable args)
	{
		Transform t = target.transform;
		bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
		Vector3 current = local ? t.localEulerAngles : t.eulerAngles;
		Vector3 start = Target(args, "rotation", current);
		args["rotation"] = current;
		if (local)
		{
			t.localEulerAngles = start;
		}
		else
		{
			t.eulerAngles = start;
		}
		Launch(target, Kind.Rotate, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args);
	}

	/// <summary>
	/// Passes a float or Vector3 from "from" to "to" to "onupdate".
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Value, args);
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		PunchScale(target, Hash("amount", amount, "time", time));
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, Kind.PunchScale, args);
	}

	public static void PunchRotation(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Kind.PunchRotation, Hash("amount", amount, "time", time));
	}

	/// <summary>
	/// Stops every tween on the object.
	/// </summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Kill();
		}
	}

	public static void StopByName(string name)
	{
		foreach (iTween tween in running.ToArray())
		{
			if (tween != null && tween.tweenName == name)
			{
				tween.Kill();
			}
		}
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (tween.tweenName == name)
			{
				tween.Kill();
			}
		}
	}

	/// <summary>
	/// Stops every tween everywhere.
	/// </summary>
	public static void ClearTweens()
	{
		foreach (iTween tween in running.ToArray())
		{
			if (tween != null)
			{
				tween.Kill();
			}
		}
		running.Clear();
	}

	private static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.tweenName = args["name"] as string;
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		tween.pingPong = args.ContainsKey("looptype") && (LoopType)args["looptype"] == LoopType.pingPong;
		if (args.ContainsKey("easetype"))
		{
			object ease = args["easetype"];
			tween.easeType = ease is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)ease) : (EaseType)ease;
		}
		else if (kind == Kind.Value || kind == Kind.PunchScale || kind == Kind.PunchRotation)
		{
			tween.easeType = EaseType.linear;
		}
		running.RemoveAll(t => t == null);
		running.Add(tween);
	}

	/// <summary>
	/// A vector key, or its "x", "y", "z" keys over the current value.
	/// </summary>
	private static Vector3 Target(Hashtable args, string key, Vector3 current)
	{
		if (args.ContainsKey(key))
		{
			return (Vector3)args[key];
		}
		if (args.ContainsKey("x"))
		{
			current.x = Convert.ToSingle(args["x"]);
		}
		if (args.ContainsKey("y"))
		{
			current.y = Convert.ToSingle(args["y"]);
		}
		if (args.ContainsKey("z"))
		{
			current.z = Convert.ToSingle(args["z"]);
		}
		return current;
	}

	private static Vector3 ShortestAngles(Vector3 from, Vector3 to)
	{
		for (int i = 0; i < 3; i++)
		{
			float d = ((to[i] - from[i]) % 360f + 540f) % 360f - 180f;
			to[i] = from[i] + d;
		}
		return to;
	}

	private void Kill()
	{
		running.Remove(this);
		Destroy(this);
		enabled = false;
	}

	private void Begin()
	{
		Transform t = transform;
		float distance = 0f;
		switch (kind)
		{
			case Kind.Move:
				from = isLocal ? t.localPosition : t.position;
				if (args.ContainsKey("path"))
				{
					// The path starts at its first point rather than at the object's position;
					// iTween by default (movetopath) first adds a leg from where the object is.
					Vector3[] points = (Vector3[])args["path"];
					path = new Vector3[points.Length + 2];
					Array.Copy(points, 0, path, 1, points.Length);
					path[0] = points[0];
					path[path.Length - 1] = points[points.Length - 1];
					for (int i = 1; i < points.Length; i++)
					{
						distance += Vector3.Distance(points[i - 1], points[i]);
					}
				}
				else
				{
					to = Target(args, "position", from);
					distance = Vector3.Distance(from, to);
				}
				break;
			case Kind.Rotate:
				from = isLocal ? t.localEulerAngles : t.eulerAngles;
				to = ShortestAngles(from, Target(args, "rotation", from));
				distance = Vector3.Distance(from, to);
				break;
			case Kind.Scale:
				from = t.localScale;
				to = Target(args, "scale", from);
				distance = Vector3.Distance(from, to);
				break;
			case Kind.Value:
				from = args["from"] is Vector3 ? (Vector3)args["from"] : new Vector3(Convert.ToSingle(args["from"]), 0f, 0f);
				to = args["to"] is Vector3 ? (Vector3)args["to"] : new Vector3(Convert.ToSingle(args["to"]), 0f, 0f);
				break;
			case Kind.PunchScale:
				from = t.localScale;
				to = (Vector3)args["amount"];
				break;
			case Kind.PunchRotation:
				from = t.localEulerAngles;
				to = (Vector3)args["amount"];
				break;
		}
		if (args.ContainsKey("speed") && !args.ContainsKey("time"))
		{
			time = distance / Convert.ToSingle(args["speed"]);
		}
	}

	private void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f)
			{
				return;
			}
			dt = -delay;
		}
		if (!started)
		{
			started = true;
			Begin();
		}
		passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		Apply(reverse ? 1f - ratio : ratio);
		if (ratio < 1f)
		{
			return;
		}
		if (pingPong)
		{
			reverse = !reverse;
			passed = 0f;
			return;
		}
		Kill();
		// Callbacks here get no argument of their own: oncompleteparams and onupdateparams, which
		// iTween passes along, are never read.
		Call("oncomplete", null);
	}

	private void Apply(float ratio)
	{
		Transform t = transform;
		float e = Ease(ratio);
		Vector3 value = from + (to - from) * e;
		switch (kind)
		{
			case Kind.Move:
				if (path != null)
				{
					value = OnPath(e);
				}
				if (isLocal)
				{
					t.localPosition = value;
				}
				else
				{
					t.position = value;
				}
				break;
			case Kind.Rotate:
				if (isLocal)
				{
					t.localEulerAngles = value;
				}
				else
				{
					t.eulerAngles = value;
				}
				break;
			case Kind.Scale:
				t.localScale = value;
				break;
			case Kind.Value:
				Call("onupdate", args["from"] is Vector3 ? (object)value : value.x);
				return;
			case Kind.PunchScale:
				t.localScale = from + to * Punch(ratio);
				break;
			case Kind.PunchRotation:
				t.localEulerAngles = from + to * Punch(ratio);
				break;
		}
		Call("onupdate", null);
	}

	/// <summary>
	/// Calls a delegate, or sends the named message to the "...target" object (the tweened object
	/// by default).
	/// </summary>
	private void Call(string key, object value)
	{
		object callback = args[key];
		if (callback is Action)
		{
			((Action)callback)();
		}
		else if (callback is Action<object>)
		{
			((Action<object>)callback)(value);
		}
		else if (callback is string)
		{
			GameObject receiver = args[key + "target"] as GameObject;
			if (receiver == null)
			{
				receiver = gameObject;
			}
			if (value != null)
			{
				receiver.SendMessage((string)callback, value, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				receiver.SendMessage((string)callback, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Catmull-Rom through every point of the path, evenly split between its segments.
	/// </summary>
	private Vector3 OnPath(float r)
	{
		int segments = path.Length - 3;
		float f = Mathf.Clamp01(r) * segments;
		int i = Mathf.Min((int)f, segments - 1);
		float u = f - i;
		Vector3 p0 = path[i], p1 = path[i + 1], p2 = path[i + 2], p3 = path[i + 3];
		return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
	}

	/// <summary>
	/// A shake out along the amount that dies away to nothing at the end.
	/// </summary>
	private static float Punch(float t)
	{
		return Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
	}

	private float Ease(float t)
	{
		switch (easeType)
		{
			case EaseType.easeOutQuad:
				return t * (2f - t);
			case EaseType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case EaseType.easeOutCirc:
				return Mathf.Sqrt(1f - (1f - t) * (1f - t));
			case EaseType.easeInOutCirc:
				return t < 0.5f ? 0.5f - 0.5f * Mathf.Sqrt(1f - 4f * t * t) : 0.5f + 0.5f * Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t));
			case EaseType.easeInBack:
				return t * t * (2.70158f * t - 1.70158f);
			default:
				return t;
		}
	}
}
