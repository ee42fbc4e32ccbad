// Stand-in for Unity's Physics (no physics engine, no dynamics): the queries test the enabled
// colliders of active objects by their world bounds, with layer masks and trigger filtering as the
// engine applies them; each fixed step, overlapping trigger pairs get OnTriggerEnter, OnTriggerStay and
// OnTriggerExit. Gravity and the layer collision table hold their values; the table, as in the engine,
// leaves the queries alone and keeps ignored layers' triggers apart.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static int defaultSolverIterations = 6;
		static readonly uint[] ignored = new uint[32];
		// The trigger pairs that overlapped at the last fixed step.
		static List<KeyValuePair<Collider, Collider>> touching = new List<KeyValuePair<Collider, Collider>>();

		/// A new run starts from the project's settings again.
		internal static void ResetSettings()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			defaultSolverIterations = 6;
			System.Array.Clear(ignored, 0, ignored.Length);
			touching.Clear();
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				ignored[layer1] |= 1u << layer2;
				ignored[layer2] |= 1u << layer1;
			}
			else
			{
				ignored[layer1] &= ~(1u << layer2);
				ignored[layer2] &= ~(1u << layer1);
			}
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			bool any = false;
			foreach (RaycastHit hit in Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction))
			{
				if (!any || hit.distance < hitInfo.distance)
					hitInfo = hit;
				any = true;
			}
			return any;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		/// All hits, in no particular order (as the engine gives them).
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Overlap(position, radius, layerMask, queryTriggerInteraction).ToArray();

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Fill(Overlap(position, radius, layerMask, queryTriggerInteraction), results);

		static int Fill<T>(List<T> found, T[] results)
		{
			int n = Mathf.Min(found.Count, results.Length);
			found.CopyTo(0, results, 0, n);
			return n;
		}

		/// The enabled colliders of active objects (prefabs, kept inactive, are not in the world).
		internal static List<Collider> Colliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Runtime.gameObjects)
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
					{
						Collider col = c as Collider;
						if ((object)col != null && col.enabled && !col.destroyed)
							list.Add(col);
					}
			return list;
		}

		/// The colliders a query with this mask and trigger setting sees; UseGlobal hits triggers
		/// (queriesHitTriggers is on, as in a new project).
		static List<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
		{
			List<Collider> list = Colliders();
			list.RemoveAll(c => (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && triggers == QueryTriggerInteraction.Ignore));
			return list;
		}

		static List<Collider> Overlap(Vector3 position, float radius, int layerMask, QueryTriggerInteraction triggers)
		{
			List<Collider> list = Candidates(layerMask, triggers);
			list.RemoveAll(c => !(c.bounds.SqrDistance(position) <= radius * radius));
			return list;
		}

		/// A ray (radius 0) or a sphere swept along direction against each collider's bounds. A ray
		/// that starts inside a collider does not hit it; a sphere that starts overlapping one hits it
		/// at distance 0, with point zero and the normal against the sweep, as the engine reports.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
				return hits;
			foreach (Collider c in Candidates(layerMask, triggers))
			{
				Bounds b = c.bounds;
				if (radius > 0f && b.SqrDistance(origin) <= radius * radius)
				{
					hits.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c });
					continue;
				}
				b.extents += Vector3.one * radius;
				float enter = 0f, leave = float.PositiveInfinity;
				int axis = -1;
				Vector3 lo = b.min, hi = b.max;
				for (int i = 0; i < 3 && enter <= leave; i++)
				{
					if (dir[i] == 0f)
					{
						if (origin[i] < lo[i] || origin[i] > hi[i])
							enter = float.PositiveInfinity;
						continue;
					}
					float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
					if (t1 > t2)
					{
						float t = t1;
						t1 = t2;
						t2 = t;
					}
					if (t1 >= enter)
					{
						enter = t1;
						axis = i;
					}
					leave = Mathf.Min(leave, t2);
				}
				// axis < 0: the origin is inside the bounds
				if (axis < 0 || enter > leave || enter > maxDistance)
					continue;
				Vector3 normal = Vector3.zero;
				normal[axis] = dir[axis] > 0f ? -1f : 1f;
				Vector3 point = origin + dir * enter - normal * radius;
				hits.Add(new RaycastHit { point = c.bounds.ClosestPoint(point), normal = normal, distance = enter, collider = c });
			}
			return hits;
		}

		/// One fixed step's trigger messages: a trigger and another collider whose bounds overlap, one
		/// of them with a Rigidbody (on it or a parent), not on the same body and not on layers set to
		/// ignore each other, get OnTriggerEnter the first step, OnTriggerStay while they stay, and
		/// OnTriggerExit when they part (not when one is disabled or destroyed, as in the engine). Each
		/// collider's object gets the message with the other collider, and so does its body's object
		/// when the body is on a parent.
		internal static void RunTriggers()
		{
			List<Collider> all = Colliders();
			Rigidbody[] bodies = all.ConvertAll(c => c.Body).ToArray();
			Bounds[] bounds = all.ConvertAll(c => c.bounds).ToArray();
			List<KeyValuePair<Collider, Collider>> now = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					if ((a.isTrigger || b.isTrigger) && ((object)bodies[i] != null || (object)bodies[j] != null) && !ReferenceEquals(bodies[i], bodies[j])
						&& (ignored[a.gameObject.layer] & (1u << b.gameObject.layer)) == 0 && Touch(bounds[i], bounds[j]))
						now.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			List<KeyValuePair<Collider, Collider>> before = touching;
			touching = now;
			foreach (KeyValuePair<Collider, Collider> p in now)
				SendTrigger(p, before.Exists(q => Same(p, q)) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (KeyValuePair<Collider, Collider> p in before)
				if (!now.Exists(q => Same(p, q)) && Object.IsAlive(p.Key) && Object.IsAlive(p.Value) && all.Contains(p.Key) && all.Contains(p.Value))
					SendTrigger(p, "OnTriggerExit");
		}

		static bool Touch(Bounds a, Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y && aMin.z <= bMax.z && bMin.z <= aMax.z;
		}

		static bool Same(KeyValuePair<Collider, Collider> p, KeyValuePair<Collider, Collider> q) => (ReferenceEquals(p.Key, q.Key) && ReferenceEquals(p.Value, q.Value)) || (ReferenceEquals(p.Key, q.Value) && ReferenceEquals(p.Value, q.Key));

		static void SendTrigger(KeyValuePair<Collider, Collider> p, string message)
		{
			SendTrigger(p.Key, p.Value, message);
			SendTrigger(p.Value, p.Key, message);
		}

		static void SendTrigger(Collider to, Collider other, string message)
		{
			if (!Object.IsAlive(to) || !Object.IsAlive(other))
				return;
			Rigidbody body = to.Body;
			Runtime.Send(to.gameObject, message, other);
			if ((object)body != null && !ReferenceEquals(body.gameObject, to.gameObject) && Object.IsAlive(body))
				Runtime.Send(body.gameObject, message, other);
		}
	}

	public struct Ray
	{
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
		public override string ToString() => string.Format("Origin: {0}, Dir: {1}", origin, m_Direction);
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}
}
