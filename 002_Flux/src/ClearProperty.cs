/*
 * Deletes a named trigger property from profile 0 when triggered.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Properties/Clear Property")]
public class ClearProperty : TriggerHandler
{
    public string propertyName = string.Empty;
    
    public override void HandleTrigger(GameObject other, object[] args)
    {
        var userprofile = UserProfilesManager.Instance.GetProfile(0);
        // The prefix matches the one PropertyCompareTriggerFilter builds, so both classes refer to
        // the same stored key.
        string key = "__TRIGGER_PROPERTY_" + propertyName;

        userprofile.DeleteKey(key);
    }
}
