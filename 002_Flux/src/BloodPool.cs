/*
 * Keeps a static registry of live blood pools. On start or spawn, a pool prunes destroyed entries,
 * then destroys itself if a BlockBloodEffectsZone trigger lies within 0.5 units. Otherwise it
 * fades out older pools within despawnRadius and adds itself. It leaves the registry on despawn or
 * destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BloodPool : MonoBehaviour
{
	public float StartTime
	{
		get
		{
			return startTime;
		}
	}
	
	private float startTime;

	[Tooltip("If other blood pools already exist within this radius they will be despawned")]
	public float despawnRadius = 1.0f;

	/// <summary>
	/// Shared by all instances; destroyed entries compare equal to null and are pruned in
	/// StartPool.
	/// </summary>
	private static List<BloodPool> bloodPools = new List<BloodPool>();

	/// <summary>
	/// Four slots, so at most four trigger colliders are checked.
	/// </summary>
	private Collider[] hitColliders = new Collider[4];

	void Start()
	{
		StartPool();
	}

	void OnSpawned()
	{
		StartPool();
	}

	private void StartPool()
	{
		startTime = Time.time;

		int index = 0;
		while(index < bloodPools.Count)
		{
			if(bloodPools[index] == null)
			{
				bloodPools.RemoveAt(index);
			}
			else
			{
				index ++;
			}
		}

		int count = Physics.OverlapSphereNonAlloc(transform.position, 0.5f, hitColliders, 1 << LayerMask.NameToLayer("Trigger"));

		for (int i = 0; i < count; i++)
		{
			BlockBloodEffectsZone noBlood = hitColliders[i].GetComponent<BlockBloodEffectsZone>();

			if(noBlood != null)
			{
				Destroy(gameObject);
				return;
			}
		}
		
		for(int i = 0; i < bloodPools.Count; i++)
		{
			if(Vector3.Distance(bloodPools[i].transform.position, transform.position) <= despawnRadius
				&& Time.time - bloodPools[i].StartTime > 1f)
			{
				TimedDestroy typeDestroy = bloodPools[i].GetComponent<TimedDestroy>();
				SpriteFader spriteFade = bloodPools[i].GetComponent<SpriteFader>();

				if(typeDestroy != null && spriteFade != null)
				{
					// Needs both components: the destroy timer is reset to the fade duration as
					// the fade starts.
					typeDestroy.Reset(spriteFade.fadeDuration);
					spriteFade.StartFade(0.0f);
				}
			}
		}

		bloodPools.Add(this);
	}

	void OnDespawned()
	{
		bloodPools.Remove(this);
	}
	
	void OnDestroy()
	{
		bloodPools.Remove(this);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, despawnRadius);
	}
}
