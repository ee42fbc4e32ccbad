/*
 * A wave event that, with chance spawnChance, spawns every prefab through the controller when the
 * event starts; otherwise it spawns none and logs the skip.
 */
using UnityEngine;

public class SpawnEnemyWaveCustomEvent : WaveCustomEvent 
{
	public GameObject[] prefabs;
    public float spawnChance = 1;

	public override void NotifyEventStart(WaveSpawnController controller)
	{
        if (Random.value < spawnChance)
        {
            for (int i = 0; i < prefabs.Length; i++)
            {
                GameObject obj = controller.Spawn(prefabs[i], true, true);
            }
        }
        else
        {
            Debug.Log("Skipping zinger spawn");
        }
	}
}
