/*
 * Weighted random choice of a prefab from a list of entries, optionally instantiating it at a
 * position and rotation.
 */
using UnityEngine;

[System.Serializable]
public class SpawnChance
{
	public GameObject prefab;
	public float chance = 1;

	public static GameObject SelectPrefab(SpawnChance[] chances)
	{
		if(chances.Length > 0)
		{
			float total = 0;
			for(int i = 0; i < chances.Length; i++)
			{
				total += chances[i].chance;
			}

			GameObject selected = null;
			// Walks the running sum of weights until it passes rand. Example: weights 1 and 3 give
			// a total of 4; rand 2.5 is not below 1 but is below 4, so the second prefab is
			// chosen.
			float rand = Random.Range(0, total);
			float testChance = 0;
			for(int i = 0; i < chances.Length; i++)
			{
				testChance += chances[i].chance;
				if(rand < testChance)
				{
					selected = chances[i].prefab;
					break;
				}
			}

			return selected;
		}

		return null;
	}

	public static GameObject Instantiate(SpawnChance[] chances, Vector3 pos, Quaternion rot)
	{
		GameObject selected = SelectPrefab(chances);
		if(selected != null)
			return (GameObject.Instantiate(selected, pos, rot));
		return null;
	}
}
