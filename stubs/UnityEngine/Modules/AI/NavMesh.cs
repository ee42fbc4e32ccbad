// Stand-in for Unity's navigation (no navigation mesh is baked): the floor is one open Walkable area,
// the tops of the scene's solid colliders that no Rigidbody moves (what a bake would walk on). A
// position samples to the nearest point of it within the distance (a point on it, to itself); a path
// between two points on it is the straight line (complete); an enabled agent on it goes where Warp
// or Move send it.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
	}

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		public void ClearCorners() { corners = new Vector3[0]; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		// Built-in areas, then the project's own (set in its navigation settings, not in the files)
		// in the order they are first named.
		static readonly List<string> areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

		public static int GetAreaFromName(string areaName)
		{
			int i = areas.IndexOf(areaName);
			if (i < 0 && !string.IsNullOrEmpty(areaName) && areas.Count < 32)
			{
				areas.Add(areaName);
				i = areas.Count - 1;
			}
			return i;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.ClearCorners();
			path.status = NavMeshPathStatus.PathInvalid;
			Vector3 from, to;
			if (!OnFloor(areaMask) || !Nearest(sourcePosition, Reach, out from) || !Nearest(targetPosition, Reach, out to))
				return false;
			path.corners = new Vector3[] { from, to };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 found;
			if (!OnFloor(areaMask) || !Nearest(sourcePosition, maxDistance, out found))
			{
				hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
				return false;
			}
			hit = new NavMeshHit { position = found, distance = Vector3.Distance(sourcePosition, found), mask = 1 << Walkable };
			return true;
		}

		const int Walkable = 0;
		// How far from the floor a path's ends may be (about a character's height).
		internal const float Reach = 2f;

		/// The floor is all Walkable: a mask without that area finds none of it.
		static bool OnFloor(int areaMask) => (areaMask & (1 << Walkable)) != 0;

		/// The nearest point of the floor to position, if one is within maxDistance.
		internal static bool Nearest(Vector3 position, float maxDistance, out Vector3 found)
		{
			found = position;
			float best = float.PositiveInfinity;
			foreach (Collider c in Physics.Colliders())
			{
				if (c.isTrigger || (object)c.Body != null)
					continue;
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max;
				Vector3 top = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), hi.y, Mathf.Clamp(position.z, lo.z, hi.z));
				float d = Vector3.Distance(position, top);
				if (d < best)
				{
					best = d;
					found = top;
				}
			}
			return best <= maxDistance;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		public int areaMask = NavMesh.AllAreas;

		public bool isOnNavMesh => isActiveAndEnabled && NavMesh.Nearest(transform.position, NavMesh.Reach, out _);
		public bool isStopped { get; set; }

		public void Stop() { isStopped = true; }

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			return true;
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);

		public void Move(Vector3 offset)
		{
			transform.position += offset;
		}
	}
}
