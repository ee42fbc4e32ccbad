// A pooled object spawned, despawned by its own first-commit script, and reused by the next spawn.
using PathologicalGames;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class PoolTests
{
	public PoolTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void PooledObjectDespawnsItselfAndIsReusedOnNextSpawn()
	{
		SpawnPool pool = new GameObject("Blood").AddComponent<SpawnPool>();
		GameObject prefab = new GameObject("Splat");
		prefab.SetActive(false);
		TimedDestroy timed = prefab.AddComponent<TimedDestroy>();
		// isPooled, with a poolName matching the pool object's name "Blood", makes the spawned
		// copy return to that pool after 0.5 seconds instead of being destroyed; the final
		// non-null check relies on this.
		timed.isPooled = true;
		timed.poolName = "Blood";
		timed.delay = 0.5f;

		Transform first = PoolManager.Pools["Blood"].Spawn(prefab, Vector3.one, Quaternion.identity);
		Assert.True(first.gameObject.activeSelf);
		Assert.Equal(Vector3.one, first.position);
		Assert.True(PlayerLoop.RunUntil(() => !first.gameObject.activeSelf, 60));

		Transform second = pool.Spawn(prefab, Vector3.zero, Quaternion.identity);
		// The second spawn hands back the very same transform, so a despawned copy is reused. It
		// is still active 15 frames later, so its timer starts again on each spawn.
		Assert.Same(first, second);
		Assert.True(second.gameObject.activeSelf);
		PlayerLoop.RunFrames(15);
		Assert.True(second.gameObject.activeSelf);
		Assert.True(PlayerLoop.RunUntil(() => !second.gameObject.activeSelf, 60));
		Assert.True(second != null);
	}
}
