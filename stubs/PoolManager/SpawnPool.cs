// Stand-in for the PoolManager plug-in's SpawnPool: a named pool (the GameObject's name) that reuses despawned instances of each prefab and instantiates only when none is free.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public class SpawnPool : MonoBehaviour
	{
		public bool delayPoolInit;

		private bool ready;
		private readonly Dictionary<Transform, List<Transform>> despawnedByPrefab = new Dictionary<Transform, List<Transform>>();
		private readonly Dictionary<Transform, Transform> prefabOfSpawned = new Dictionary<Transform, Transform>();

		public bool isReady
		{
			get { return ready; }
		}

		void Awake()
		{
			// Pools destroyed without OnDestroy (the stand-in's reset) are dropped first.
			foreach (string key in new List<string>(PoolManager.Pools.Keys))
			{
				if (PoolManager.Pools[key] == null)
				{
					PoolManager.Pools.Remove(key);
				}
			}
			PoolManager.Pools[gameObject.name] = this;
			if (!delayPoolInit)
			{
				InitPrefabPools();
			}
		}

		void OnDestroy()
		{
			SpawnPool registered;
			if (PoolManager.Pools.TryGetValue(gameObject.name, out registered) && registered == this)
			{
				PoolManager.Pools.Remove(gameObject.name);
			}
		}

		// No prefab pools are configured to preload here, so the pool is ready once this has run.
		public void InitPrefabPools()
		{
			ready = true;
		}

		public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
		{
			return Spawn(prefab.transform, pos, rot);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			List<Transform> despawned;
			if (!despawnedByPrefab.TryGetValue(prefab, out despawned))
			{
				despawned = new List<Transform>();
				despawnedByPrefab[prefab] = despawned;
			}
			despawned.RemoveAll(t => t == null);
			Transform inst;
			if (despawned.Count > 0)
			{
				inst = despawned[despawned.Count - 1];
				despawned.RemoveAt(despawned.Count - 1);
				inst.position = pos;
				inst.rotation = rot;
			}
			else
			{
				inst = ((GameObject)Instantiate(prefab.gameObject, pos, rot)).transform;
				inst.parent = transform;
			}
			prefabOfSpawned[inst] = prefab;
			inst.gameObject.SetActive(true);
			inst.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return inst;
		}

		public void Despawn(Transform instance)
		{
			Transform prefab;
			if (instance == null || !prefabOfSpawned.TryGetValue(instance, out prefab))
			{
				Debug.LogError("SpawnPool " + gameObject.name + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool");
				return;
			}
			prefabOfSpawned.Remove(instance);
			instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
			instance.gameObject.SetActive(false);
			instance.parent = transform;
			despawnedByPrefab[prefab].Add(instance);
		}
	}
}
