/*
 * Spawns debris chunks from the Dismembers pool when fired during play, and gives each one a
 * randomized velocity, spin and sprite scale. The chunk type sets both how many chunks spawn and
 * which prefabs they are drawn from.
 */
using UnityEngine;
using System;

[WellFired.USequencerEvent("Gameplay/Spawn Chunks")]
[WellFired.USequencerFriendlyName("Spawn Chunks")]
public class SpawnChunksSequenceEvent : WellFired.USEventBase
{
	public Transform spawnPoint;
	public float angleSpread = 0f;
	public ChunkType chunkType = ChunkType.WoodLight;
	public Vector3 velocity = Vector3.zero;

	public override void FireEvent()
	{
		// When no spawn point is set, the event's affected object is used instead.
		var spawn = spawnPoint == null ? AffectedObject.transform : spawnPoint;
		if (chunkType != ChunkType.None && Application.isPlaying)
		{
			var chunkCount = GlobalUtils.GetChunkCount(chunkType);
			var prefabs = GlobalUtils.LoadChunkPrefabs(chunkType);
			for (int i = 0; i < chunkCount; ++i)
			{
				Vector3 linearVelocity = velocity;

				// The first random tilt about Z is up to ±angleSpread degrees, so an angleSpread
				// of 0 leaves the velocity unchanged here.
				linearVelocity = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(-angleSpread, angleSpread)) * linearVelocity;

				GameObject prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Count)];
				if (prefab != null)
				{
					// Each chunk spawns 2 units above the spawn point, shifted by up to half a
					// unit both horizontally and vertically.
					var chunk = PathologicalGames.PoolManager.Pools["Dismembers"].Spawn(prefab, spawn.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;

					var rigid = chunk.GetComponent<Rigidbody>();

					Quaternion rot = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-30f, 30f));
					linearVelocity = rot * linearVelocity;
					// A second tilt of ±30 degrees is applied on every chunk, and then a random
					// depth component from -1 to 1 replaces z.
					linearVelocity.z = UnityEngine.Random.Range(-1f, 1f);

					rigid.velocity = linearVelocity;
					// The Z spin is negative or positive with equal odds, with a magnitude between
					// 900 (2×180×2.5) and 2160 (1.5×360×4).
					rigid.angularVelocity = new Vector3(0f, 0f, (UnityEngine.Random.value < 0.5f ? UnityEngine.Random.Range(-1.5f * 360 * 4f, -2f * 180 * 2.5f) : UnityEngine.Random.Range(1.5f * 360 * 4f, 2f * 180 * 2.5f)));

					var sprite = chunk.GetComponentInChildren<tk2dSprite>();
					// Only x and y are scaled, by one shared factor from 1 to 2.5, so the sprite
					// keeps its proportions.
					var scaleRand = UnityEngine.Random.Range(1f, 2.5f);

					Vector3 scale = Vector3.one;
					scale.x *= scaleRand;
					scale.y *= scaleRand;
					sprite.transform.localScale = scale;
				}
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
