/*
 * When triggered, it only logs an error that names its replacement handler; no weapons are
 * restored or dropped.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Restore Drop Player Weapons")]
public class RestoreDropPlayerWeapons : TriggerHandler
{
    public bool dropStrongWeapons = true;

    public override void HandleTrigger (GameObject other, object[] args)
    {
        Debug.LogError("Restore Drop Player Weapons is deprecated! Use Restore Player Weapons instead.");
    }
}
