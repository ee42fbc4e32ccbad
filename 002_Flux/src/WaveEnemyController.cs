/*
 * Shows the profile object matching an enemy type, hides the rest, and writes the kill count into
 * every count label.
 */
using UnityEngine;

/// <summary>
/// Controller for setting the current enemy profile and kill count text in the multi_wave_complete menu
/// </summary>

public class WaveEnemyController : MonoBehaviour 
{	
	[System.Serializable]
	public class EnemyProfile 
    {
		public GameObject profileObject;
		public string enemyType = string.Empty;
    }

	public EnemyProfile[] enemyProfiles;

	public tk2dTextMesh[] countTexts;

    public void SetEnemy(string enemyType, int count)
    {
        for (int i = 0; i < enemyProfiles.Length; i++)
        {
            // This is an exact, case-sensitive string match, so an unknown type hides every
            // profile.
            if (enemyProfiles[i].enemyType == enemyType)
            {
                enemyProfiles[i].profileObject.SetActive(true);
            }

            else

            {
                enemyProfiles[i].profileObject.SetActive(false);
            }
        }

        for (int i = 0; i < countTexts.Length; i++)
        {
            // Formats as "x" plus the count, so 12 becomes "x12".
            countTexts[i].text = "x" + count;
        }

    }
}
