using UnityEngine;

/// <summary>
/// A data asset that stores policies for spawning pickups during survival.
/// </summary>
public class SpawnPolicyDataAsset : ScriptableObject
{
    /// <summary>
    /// Groups of spawn policies, looked up by name.
    /// </summary>
    public SpawnPolicyGroup[] policyObjects;
}
