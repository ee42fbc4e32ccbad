/*
 * Holds the score pickup prefabs that ScorePrefabData loads as scorePickups.
 */
using UnityEngine;

public class ScorePickupDataAsset : ScriptableObject
{
	public Pickup[] scoreObjects;
}
