/*
 * Keeps each child point at a random offset around a target, moved to the nearest navigation
 * position. Every retargetCooldown seconds it picks a new random player when targetType is
 * RandomPlayer and re-rolls all offsets; between re-rolls the points track the moving target.
 */
using UnityEngine;

public class TargetFollowPattern : MonoBehaviour
{
	public ProjectileSpawner.TargetType targetType = ProjectileSpawner.TargetType.RandomPlayer;
	public Transform target = null;
	public Transform[] childPoints = null;
	public float patternOffset = 0;
	public bool followNavMesh = true;
	public float retargetCooldown = 2.0f;

	protected Vector3[] childOffsets = null;

	private float currentTime = 0.0f;

	private void Update() {
		currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		// A null target is re-picked each frame until a player exists.
		if(currentTime >= retargetCooldown || target == null) {
			if(targetType == ProjectileSpawner.TargetType.RandomPlayer) {
				if(AIBlackboard.Instance.Players.Count > 0) target = AIBlackboard.Instance.Players[Random.Range(0, AIBlackboard.Instance.Players.Count)].transform;
			}
		}
		// Offsets are also rebuilt whenever childPoints changes length, keeping both arrays
		// matched.
		if(currentTime >= retargetCooldown || (childOffsets == null || childOffsets.Length != childPoints.Length)) {
			if(childOffsets == null || childOffsets.Length != childPoints.Length) childOffsets = new Vector3[childPoints.Length];
			for(int i = 0; i < childPoints.Length; i++) {
				// With patternOffset 2, each point lies up to 2 units off the target on x and z.
				childOffsets[i] = new Vector3(Random.Range(-patternOffset, patternOffset), 0, Random.Range(-patternOffset, patternOffset));
			}
		}
		if(currentTime >= retargetCooldown) {
			currentTime = 0;
		}
		UpdateTargetPoints();
	}

	protected virtual void UpdateTargetPoints() {
		if(target != null) {
			for(int i = 0; i < childPoints.Length; i++) {
				Vector3 offsetPosition = target.position + childOffsets[i];
				if(MakeTargetPointValid(ref offsetPosition)) {
					childPoints[i].position = offsetPosition;
				}
			}
		}
	}

	protected virtual bool MakeTargetPointValid(ref Vector3 pt) {
		Vector3 closestPoint = Vector3.zero;
		// A point with no navigation position within 1 unit keeps its previous position.
		if(NavUtils.GetNearestPosition(pt, 1.0f, int.MaxValue, out closestPoint)) {
			pt = closestPoint;
			return true;
		}
		return false;
	}
}
