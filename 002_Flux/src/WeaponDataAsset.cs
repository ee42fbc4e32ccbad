/*
 * Asset holding an array of weapon GameObjects.
 */
using UnityEngine;

public class WeaponDataAsset : ScriptableObject
{
	public GameObject[] weaponObjects;
}
