/*
 * Raises a stored unlock value by one: a key that was never set reads as 0 and is written back as
 * 1.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Unlocks/Increment Unlock")]
public class IncrementUnlock : TriggerHandler
{
    public string key = string.Empty;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        int value = UnlockManager.Instance.Profile.GetInt(key, 0);
        UnlockManager.Instance.SetUnlockPref(key, value + 1);
    }
}
