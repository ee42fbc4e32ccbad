/*
 * Finds damage zones overlapping a chain of spheres cast from this object and delivers damage to
 * them. Each sweep steps spheres along a direction rotated about z by anglePerSweep. Each sphere's
 * radius shrinks by taper, and the next sphere starts one radius further on, until range is
 * covered. Hits are collected without duplicates, filtered by target and by this zone's and its
 * parent's excluded sources, then notified with a sideways knockback. A scan runs once on enable,
 * or every frame with processEveryFrame, and a small cache maps colliders to their DamageZone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AttackZone : MonoBehaviour
{
	public Vector3 dir = Vector3.forward;
	public float taper;
	public Vector3 offset = Vector3.zero;
	public float range = 1.0f;
	public float depth = 1.0f;
	public int sweepCount = 1;
	public float anglePerSweep;
	public bool onlyHitTarget = false;
	public bool processEveryFrame = false;
	public bool useTranformRootForce = false;
	/// <summary>
	/// When set, hits are reported on the parent's callbacks and credited to the parent's source,
	/// and the parent's exclusions also apply.
	/// </summary>
	public AttackZone parentZone = null;
	/// <summary>
	/// The only source that can be hit when onlyHitTarget is set.
	/// </summary>
	[HideInInspector] public Transform target;
	[HideInInspector] public List<GameObject> excludedSources = new List<GameObject>();

	public Action<AttackZone, GameObject, DamageData> AttackDamageCallback;
	public event Action<AttackZone, DamageZone, GameObject> OnAttackSuccess;

	private DamageData damageData = new DamageData();
	private HeroBrain sourceBrain;
	private Transform source;
	/// <summary>
	/// Setting the source also caches its HeroBrain, if it has one, which receives hit counts.
	/// </summary>
	public Transform Source { get { return source; } set { source = value; if (source == null) sourceBrain = null; else sourceBrain = source.GetComponent<HeroBrain>(); } }
	private int layerMask;

	private class DamageZoneStore
	{
		public Collider collider;
		public DamageZone damageZone;
		public float lastUpdateTime;
	}

	/// <summary>
	/// Fixed ENEMY_COUNT-slot cache from collider to DamageZone, which saves a GetComponent call
	/// per overlap.
	/// </summary>
	private DamageZoneStore[] damageZoneCache = new DamageZoneStore[ENEMY_COUNT];
	/// <summary>
	/// Each sphere reports at most HIT_COLLIDERS colliders, because OverlapSphereNonAlloc fills
	/// only the buffer's length.
	/// </summary>
	private Collider[] hitColliders = new Collider[HIT_COLLIDERS];
	private List<DamageZone> hitDamageZones = new List<DamageZone>(); 

	private const int HIT_COLLIDERS = 4;
	private const int ENEMY_COUNT = 8;

	/// <summary>
	/// Removes every OnAttackSuccess handler one by one. AttackDamageCallback is not touched.
	/// </summary>
	public void ClearAttackDelegates()
	{
		if (OnAttackSuccess != null)
		{
			Delegate[] delegates = OnAttackSuccess.GetInvocationList();
			for (int i = 0; i < delegates.Length; i++)
				OnAttackSuccess -= (Action<AttackZone, DamageZone, GameObject>) delegates[i];
		}
	}

	/// <summary>
	/// Coroutine that waits the given number of frames, then deactivates the object. Zero or
	/// negative frames deactivate it on the first step.
	/// </summary>
	public System.Collections.IEnumerator DelayedDisable(int frames)
	{
		for (int i = 0; i < frames; i++)
			yield return null;

		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		layerMask = 1 << LayerMask.NameToLayer("DamageTrigger");
		// One-shot zones scan only when enabled, so each re-enable scans again.
		if (!processEveryFrame) UpdateAttackZone();
	}

	void Update()
	{
		if (processEveryFrame)
			UpdateAttackZone();
	}

	protected void UpdateAttackZone()
	{
		hitDamageZones.Clear();

		float currentSweep = 0f;
		for (int i = 0; i < sweepCount; i++)
		{
			// Sweep i points along dir, turned by this object's rotation and by i * anglePerSweep
			// degrees about z.
			Vector3 dirVector = (transform.rotation * Quaternion.Euler(0, 0, currentSweep)) * dir.normalized;
			Vector3 originPos = (transform.position + (transform.rotation * offset));
			Vector3 hitPos = originPos;
			float currentDepth = depth;
			// With depth 1, taper 0.25 and range 3, spheres of radius 1, 0.75, 0.5 and 0.25 sit at
			// distances 0, 1, 1.75 and 2.25. The radius then reaches 0 and the loop stops.
			while (Vector3.Distance(originPos, hitPos) < range)
			{
				int hits = Physics.OverlapSphereNonAlloc(hitPos, currentDepth, hitColliders, layerMask);
				for (int h = 0; h < hits; h++)
				{
					DamageZoneStore store = FindStoredDamageZone(hitColliders[h]);
					DamageZone hitDamageZone = null;
					if (store != null)
						hitDamageZone = store.damageZone;
					else
						hitDamageZone = hitColliders[h].GetComponent<DamageZone>();
					UpdateStoredDamageZone(hitColliders[h], hitDamageZone);
					// Skips disabled zones, zones of this zone's own source, and zones already
					// found by an earlier sphere or sweep.
					if (hitDamageZone != null && hitDamageZone.enabled && hitDamageZone.source != source && !hitDamageZones.Contains(hitDamageZone))
						hitDamageZones.Add(hitDamageZone);
				}

				hitPos += dirVector * currentDepth;
				currentDepth -= taper;
				if (currentDepth <= 0.0f)
					break;
			}
			currentSweep += anglePerSweep;
		}

		if (onlyHitTarget)
		{
			for (int i = 0; i < hitDamageZones.Count; i++)
			{
				// Damages at most one zone: the first one whose source is the target and is not
				// excluded.
				if (hitDamageZones[i].source == target && !excludedSources.Contains(hitDamageZones[i].source.gameObject))
				{
					if (parentZone == null || !parentZone.excludedSources.Contains(hitDamageZones[i].source.gameObject))
					{
						ProcessDamageZone(hitDamageZones[i]);
						break;
					}
				}
			}

			if (sourceBrain != null)
				sourceBrain.OnHitCount(1);
		}
		else
		{
			// Damages every non-excluded zone that has a source, and reports the count only if it
			// is positive.
			int currentHitCount = 0;
			for (int i = 0; i < hitDamageZones.Count; i++)
			{
				if (hitDamageZones[i].source != null && !excludedSources.Contains(hitDamageZones[i].source.gameObject))
				{
					if (parentZone == null || !parentZone.excludedSources.Contains(hitDamageZones[i].source.gameObject))
					{
						ProcessDamageZone(hitDamageZones[i]);
						currentHitCount++;
					}
				}
			}

			if (sourceBrain != null && currentHitCount > 0)
				sourceBrain.OnHitCount(currentHitCount);
		}
	}

	private void ProcessDamageZone(DamageZone damageZone)
	{
		// Knockback points from this zone toward the hit zone, or along this zone's facing. It is
		// flattened to x, so it becomes unit left or right, or zero if it had no x part.
		Vector3 force = useTranformRootForce ? (damageZone.transform.position - transform.position).normalized : (transform.rotation * dir.normalized);
		force.y = 0.0f;
		force.z = 0.0f;
		force.Normalize();

		// damageData is one instance kept by this zone, so each receiver is given the same object
		// with only force updated.
		damageData.force = force;
		if (parentZone == null)
		{
			if (AttackDamageCallback != null)
				AttackDamageCallback(this, (damageZone.source == null) ? null : damageZone.source.gameObject, damageData);

			damageZone.NotifyDamage(source.gameObject, damageData);
			if (OnAttackSuccess != null) 
				OnAttackSuccess(this, damageZone, damageZone.source.gameObject);
		}
		else
		{
			if (parentZone.AttackDamageCallback != null)
				parentZone.AttackDamageCallback(this, (damageZone.source == null) ? null : damageZone.source.gameObject, damageData);
			damageZone.NotifyDamage(parentZone.source.gameObject, damageData);
			if (parentZone.OnAttackSuccess != null) 
				parentZone.OnAttackSuccess(this, damageZone, damageZone.source.gameObject);
		}
	}

	private DamageZoneStore FindStoredDamageZone(Collider col)
	{
		for (int i = 0; i < damageZoneCache.Length; i++)
		{
			if (damageZoneCache[i] != null && damageZoneCache[i].collider == col)
				return damageZoneCache[i];
		}

		return null;
	}

	private void UpdateStoredDamageZone(Collider col, DamageZone damageZone)
	{
		// If the collider is already stored, nothing changes, so lastUpdateTime records when an
		// entry was written. Otherwise one slot is chosen by comparing lastUpdateTime and then
		// overwritten.
		int oldestIndex = -1;
		float oldestTime = float.MaxValue;
		for (int i = 0; i < damageZoneCache.Length; i++)
		{
			if (oldestIndex < 0 || damageZoneCache[i] == null || damageZoneCache[i].lastUpdateTime < oldestTime)
			{
				oldestIndex = i;
				oldestTime = (damageZoneCache[i] == null) ? float.MaxValue : damageZoneCache[i].lastUpdateTime;
			}

			if (damageZoneCache[i] != null && damageZoneCache[i].collider == col)
				return;
		}

		if (oldestIndex >= 0)
		{
			if (damageZoneCache[oldestIndex] == null)
				damageZoneCache[oldestIndex] = new DamageZoneStore();

			damageZoneCache[oldestIndex].collider = col;
			damageZoneCache[oldestIndex].damageZone = damageZone;
			damageZoneCache[oldestIndex].lastUpdateTime = Time.timeSinceLevelLoad;
		}
	}

	/// <summary>
	/// Draws the same sphere chain that UpdateAttackZone tests.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;

		float currentSweep = 0;
		for (int i = 0; i < sweepCount; i++)
		{
			Vector3 dirVector = (transform.rotation * Quaternion.Euler(0, 0, currentSweep)) * dir.normalized;
			Vector3 originPos = (transform.position + (transform.rotation * offset));
			Vector3 hitPos = originPos;
			float currentDepth = depth;
			while (Vector3.Distance(originPos, hitPos) < range)
			{
				Gizmos.DrawWireSphere(hitPos, currentDepth);

				hitPos += dirVector * currentDepth;
				currentDepth -= taper;
				if (currentDepth <= 0.0f)
					break;
			}
			currentSweep += anglePerSweep;
		}
	}

	[ContextMenu("Normalize Direction")]
	public void NormalizeDirection()
	{
		dir = dir.normalized;
	}
}
