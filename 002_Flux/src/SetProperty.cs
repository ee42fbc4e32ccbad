/*
 * When triggered, stores one typed value in the profile at index 0 under a key built from a fixed
 * prefix and propertyName.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Properties/Set Property")]
public class SetProperty : TriggerHandler {
	public PlayerPrefs2.PropertyType propertyType;
	public string propertyName = string.Empty;

	public int intVal = 0;
	public float floatVal = 0.0f;
	public bool boolVal = false;
	public string stringVal = string.Empty;

	public override void HandleTrigger(GameObject other, object[] args) {
		UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
		// For propertyName Door the key becomes __TRIGGER_PROPERTY_Door.
		string key = "__TRIGGER_PROPERTY_" + propertyName;
		// Only the value field matching propertyType is written; the other three are ignored.
		switch(propertyType) {
			case PlayerPrefs2.PropertyType.Int:
				profile.SetInt(key, intVal);
				break;
			case PlayerPrefs2.PropertyType.Float:
				profile.SetFloat(key, floatVal);
				break;
			case PlayerPrefs2.PropertyType.Bool:
				profile.SetBool(key, boolVal);
				break;
			case PlayerPrefs2.PropertyType.String:
				profile.SetString(key, stringVal);
				break;
		}
	}
}
