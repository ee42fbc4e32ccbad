// Stand-in for Unity's navigation (no navigation mesh is baked): queries find nothing; an agent
// goes where Warp or Move send it, unconstrained.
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
			return false;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
			return false;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		public int areaMask = NavMesh.AllAreas;

		public bool isOnNavMesh => false;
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
