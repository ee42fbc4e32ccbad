/*
 * Checks a named trigger property in profile 0, either by comparing it with a configured int,
 * float, bool or string or by testing whether it exists, and lets the trigger fire on a match. The
 * key uses the same prefix that ClearProperty uses. Ordering comparisons on bool and string log an
 * error and fall through to false, as does any combination without a case.
 */
using System;
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Properties/Compare")]
public class PropertyCompareTriggerFilter : TriggerFilter
{
	public enum CompareType
	{
		Equals,
		NotEquals,
		Greater,
		GreaterEqual,
		Less,
		LessEqual,
        Exists,
        NotExists
	}

	public string propertyName = string.Empty;

	/// <summary>
	/// Selects the comparison. Exists and NotExists ignore propertyType and all the value fields.
	/// </summary>
	public PropertyCompareTriggerFilter.CompareType compareType;
	
	/// <summary>
	/// Selects which value field and which profile getter are used.
	/// </summary>
	public PlayerPrefs2.PropertyType propertyType;
	
	public int intVal;

	public float floatVal;

	public bool boolVal;

	public string stringVal = string.Empty;
	/// <summary>
	/// Used only for string Equals and NotEquals, where it switches to case-insensitive matching
	/// under the invariant culture.
	/// </summary>
	public bool stringCompareNoCase;

	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
        var userprofile = UserProfilesManager.Instance.GetProfile(0);
        string key = "__TRIGGER_PROPERTY_" + propertyName;

		switch (compareType)
		{
		case PropertyCompareTriggerFilter.CompareType.Equals:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                // The configured value is passed as the getter's second argument. Where that
                // argument is returned for a missing key, Equals passes and NotEquals fails for a
                // property that was never set.
                return intVal == userprofile.GetInt(key, intVal);
			case PlayerPrefs2.PropertyType.Float:
                return floatVal == userprofile.GetFloat(key, floatVal);
			case PlayerPrefs2.PropertyType.Bool:
                return boolVal == userprofile.GetBool(key, boolVal);
			case PlayerPrefs2.PropertyType.String:
                var s = userprofile.GetString(key, stringVal);
				
				if (stringCompareNoCase)
				{
					// For example, a stored "Boss" and a stringVal of "boss" match here but not
					// with == below.
					return stringVal.Equals(s, StringComparison.InvariantCultureIgnoreCase);
				}
				else
				{
					return stringVal == s;
				}
			}

			break;
		case PropertyCompareTriggerFilter.CompareType.NotEquals:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                return intVal != userprofile.GetInt(key, intVal);
			case PlayerPrefs2.PropertyType.Float:
                return floatVal != userprofile.GetFloat(key, floatVal);
			case PlayerPrefs2.PropertyType.Bool:
                return boolVal != userprofile.GetBool(key, boolVal);
			case PlayerPrefs2.PropertyType.String:
                var s = userprofile.GetString(key, stringVal);

				if (stringCompareNoCase)
				{
					return !stringVal.Equals(s, StringComparison.InvariantCultureIgnoreCase);
				}
				else
				{
					return stringVal != s;
				}
			}

			break;
		case PropertyCompareTriggerFilter.CompareType.Greater:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                // The stored value is on the left. With intVal 3, a stored 5 passes Greater and a
                // stored 3 does not.
                return (userprofile.GetInt(key, intVal) > intVal);
			case PlayerPrefs2.PropertyType.Float:
                return (userprofile.GetFloat(key, floatVal) > floatVal);
			case PlayerPrefs2.PropertyType.Bool:
			case PlayerPrefs2.PropertyType.String:
				// Logs and leaves the switch, so the method ends at the final return false.
				Debug.LogError(compareType + " not valid for " + propertyType);
				break;
			}

			break;
		case PropertyCompareTriggerFilter.CompareType.GreaterEqual:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                return (userprofile.GetInt(key, intVal) >= intVal);
			case PlayerPrefs2.PropertyType.Float:
                return (userprofile.GetFloat(key, floatVal) >= floatVal);
			case PlayerPrefs2.PropertyType.Bool:
			case PlayerPrefs2.PropertyType.String:
				Debug.LogError(compareType + " not valid for " + propertyType);
				break;
			}

			break;
		case PropertyCompareTriggerFilter.CompareType.Less:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                return (userprofile.GetInt(key, intVal) < intVal);
			case PlayerPrefs2.PropertyType.Float:
                return (userprofile.GetFloat(key, floatVal) < floatVal);
			case PlayerPrefs2.PropertyType.Bool:
			case PlayerPrefs2.PropertyType.String:
				Debug.LogError(compareType + " not valid for " + propertyType);
				break;
			}

			break;
		case PropertyCompareTriggerFilter.CompareType.LessEqual:
			switch (propertyType)
			{
			case PlayerPrefs2.PropertyType.Int:
                return (userprofile.GetInt(key, intVal) <= intVal);
			case PlayerPrefs2.PropertyType.Float:
                return (userprofile.GetFloat(key, floatVal) <= floatVal);
			case PlayerPrefs2.PropertyType.Bool:
			case PlayerPrefs2.PropertyType.String:
				Debug.LogError(compareType + " not valid for " + propertyType);
				break;
			}
            break;
        case CompareType.Exists:
            // The existence checks never read the value, so a stored property of any type counts.
            return userprofile.HasKey(key);
        case CompareType.NotExists:
            return !userprofile.HasKey(key);
		}
		
		// Reached for invalid type pairings and for any enum value that has no case.
		return false;
	}
}
