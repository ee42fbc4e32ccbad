using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Contains a static dictionary of data containing all known unlocks.  Each unlock
/// must have a unique id, a type (string), a unique profile prefs key, an operation 
/// and a parameter (for certcain ops).
/// </summary>

public class UnlockManager
{
  
  /// <summary>
  /// For numeric ops, an entry is unlocked when "profile value op targetValue" holds. For example,
  /// GreaterEqual with target 3 unlocks at 3.
  /// </summary>
  enum UnlockOperation
  {
    Boolean,         // preferences must contain boolean value
    InverseBoolean,  // same as Boolean, but boolean value is inverted
    Greater,
    GreaterEqual,
    Equal,
    Less,
    LessEqual,
  }

  /// <summary>
  /// Kind of unlock, named by the Type field of the unlocks data; entries without one are Unknown.
  /// </summary>
  public enum UnlockType
  {
    Level,
    Character,
    Tablet,
    Media,
    Unknown,
  }

  struct UnlockDefinition
  {
    public string prefKey;
    public UnlockOperation op;
    public int targetValue;
    public UnlockType unlockType;
  }

  /// <summary>
  /// Listeners receive the unlock id. Several methods invoke this only when they see a change from
  /// locked to unlocked.
  /// </summary>
  public Action<string> OnUnlocked;

  static UnlockManager inst = null;

  UserProfile userProfile;
  bool loaded = false;

  Dictionary<string,UnlockDefinition> unlocks = new Dictionary<string, UnlockDefinition>();
  List<string> overrides = new List<string>();

  // Singleton instance
  public static UnlockManager Instance {
    get {
      if( inst == null ) {
        inst = new UnlockManager();
      }
      return inst;
    }
  }

  /// Initialize the unlock data
  public void Init( UserProfile profile, bool force=false )
  {
    // Definitions are parsed once. Later calls only swap the profile unless force is set. A forced
    // reload overwrites ids present in the data but keeps ids that were dropped from it. A missing
    // asset still marks the data as loaded.
    if( !loaded || force ) {
      // Load unlock definitions
      var unlockDataText = AssetBundleUtils.LoadAsset<TextAsset>( "Data/unlocks", ".txt" );
      if( unlockDataText != null ) {

        // Parse the JSON unlock data
        // Each entry in the list is a Dictionary<string,object>
        var defList = MiniJSON.Json.Deserialize(unlockDataText.text) as List<object>;
        foreach( var obj in defList ) {
          // Each entry needs ID, PrefKey and Operation, or the lookup throws. Type and Target are
          // optional, and Target defaults to 0.
          var def = (Dictionary<string,object>)obj;
          
          // Deconstruct unlock definition entry
          UnlockDefinition tmpDef;
          tmpDef = new UnlockDefinition();

          var unlockId = (string)def["ID"];
          tmpDef.prefKey = (string)def["PrefKey"];
                      
          var tmpOp = (string)def["Operation"];
          // An invalid Operation or Type is only logged. The entry is still stored.
          if( !EnumHelpers<UnlockOperation>.TryConvert(tmpOp, out tmpDef.op) ) {
            Debug.LogError("Invalid UnlockOperation \""+tmpOp+"\"");
          }

          if( def.ContainsKey( "Type" ) ) {
            var type = (string)def["Type"];
            if( !EnumHelpers<UnlockType>.TryConvert(type, out tmpDef.unlockType) ) {
              Debug.LogError("Invalid UnlockType \""+type+"\"");
            }
          }
          else {
            tmpDef.unlockType  = UnlockType.Unknown;
            Debug.LogWarning("Unlock \""+unlockId+"\" missing type");
          }

          if( def.ContainsKey("Target") ) {
            // MiniJSON returns whole numbers boxed as long, so the value must be unboxed as long
            // before narrowing to int.
            tmpDef.targetValue = (int)(long)def["Target"];
          }

          // Store the unlock definition
          unlocks[unlockId] = tmpDef;
        }
      }      
      loaded = true;
    }
    
    // Save the user profile
    userProfile = profile;
  }

  /// The UserProfile object that this manager checks
  public UserProfile Profile {
    get {
      return userProfile;
    }
  }

  /// Returns true if the element is locked; false if it has been unlocked
  public bool IsLocked( string id )
  {
    if( overrides.Contains(id) ) {
      return false;
    }
    
    UnlockDefinition def;
    if( unlocks.TryGetValue(id, out def) ) {
      switch( def.op ) {
      case UnlockOperation.Boolean:
        // An absent bool pref counts as false, so Boolean entries start locked.
        return !userProfile.GetBool(def.prefKey, false);
        
      case UnlockOperation.InverseBoolean:
        // An absent pref counts as true, so the entry is locked until the pref is explicitly set
        // to false.
        return userProfile.GetBool(def.prefKey, true);
        
      case UnlockOperation.Greater:
        // An absent int pref counts as 0 in every numeric comparison.
        return (userProfile.GetInt(def.prefKey, 0) <= def.targetValue);
        
      case UnlockOperation.GreaterEqual:
        return (userProfile.GetInt(def.prefKey, 0) < def.targetValue);
        
      case UnlockOperation.Equal:
        return (userProfile.GetInt(def.prefKey, 0) != def.targetValue);
        
      case UnlockOperation.Less:
        return (userProfile.GetInt(def.prefKey, 0) >= def.targetValue);
        
      case UnlockOperation.LessEqual:
        return (userProfile.GetInt(def.prefKey, 0) > def.targetValue);
      }
    }
    
    return true; // unknown element
  }

  /// Returns the type of the specified element
  public UnlockType GetUnlockType( string id )
  {
    UnlockDefinition def;
    if( unlocks.TryGetValue(id, out def) ) {
      return def.unlockType;
    }
    return UnlockType.Unknown;
  }

  /// Add a temporary override for the specified unlock
  public void AddUnlockOverride( string id )
  {
    if( !overrides.Contains(id) ) {
      // check existing unlock state
      bool wasLocked = IsLocked(id);

      overrides.Add(id);      

      // send unlock notification if necessary
      if( wasLocked && !IsLocked(id) && OnUnlocked != null ) {
        OnUnlocked(id);
      }
    }
  }

  /// Remove a temporary override for the specified unlock
  public void RemoveUnlockOverride( string id )
  {
    // Removing an override sends no notification, even if the entry becomes locked again.
    overrides.Remove(id);
  }

  /// Remove all unlock overrides
  public void ClearUnlockOverrides()
  {
    overrides.Clear();
  }

  /// Sets a pref value used for unlocks that only need booleans
  /// Sends unlock notification
  public void SetUnlockPref( string key, bool value )
  {
    // Only the first definition using this key is examined, and only that one can trigger a
    // notification. An unknown key or a non-boolean op is logged, and the value is not written.
    bool found = false;

    // Find the unlocks using this pref
    foreach( var kv in unlocks ) {
      if( kv.Value.prefKey == key ) {
        found = true;
        if( kv.Value.op == UnlockOperation.Boolean || 
            kv.Value.op == UnlockOperation.InverseBoolean
            ) 
        {
          // The lock state is captured before the write so that a locked-to-unlocked change can be
          // detected.
          var lockState = IsLocked(kv.Key);
          
          // Update the profile
          userProfile.SetBool(key, value);
          
          // Send notification to registered listeners
          if( lockState && !IsLocked(kv.Key) ) {
            if( OnUnlocked != null ) {
              OnUnlocked(kv.Key);
            }
          }
        }
        else {
          Debug.LogError("Trying to set boolean value to non-boolean unlock \"" + key + "\"");
        }
        break;
      }
    }
    
    if( !found ) {
      Debug.LogError("Failed to set unlock pref key \"" + key + "\"");
    }
  }

  /// Sets a pref value used for unlocks that require numeric comparison.
  /// Sends unlock notification
  public void SetUnlockPref( string key, int value )
  {
    // Same rules as the bool overload, but it accepts every op except the two boolean ones.
    bool found = false;
    
    // Find the unlocks using this pref
    foreach( var kv in unlocks ) {
      if( kv.Value.prefKey == key ) {
        found = true;
        if( kv.Value.op != UnlockOperation.Boolean &&
            kv.Value.op != UnlockOperation.InverseBoolean
            ) 
        {
          var lockState = IsLocked(kv.Key);
          
          // Update the profile
          userProfile.SetInt(key, value);
          
          // Send notification to registered listeners
          if( lockState && !IsLocked(kv.Key) ) {
            if( OnUnlocked != null ) {
              OnUnlocked(kv.Key);
            }
          }
        }
        else {
          Debug.LogError("Trying to set integer value to non-integer unlock \"" + key + "\"");
        }
        break;
      }
    }
    
    if( !found ) {
      Debug.LogError("Failed to set unlock pref key \"" + key + "\"");
    }
  }

  /// Returns the prefs key associated with the specified unlock id
  public string GetPrefKey( string id )
  {
    UnlockDefinition def;
    if( unlocks.TryGetValue(id, out def) ) {
      return def.prefKey;
    }
    return string.Empty;
  }

  /// Returns a list of unlock ids
  public string[] GetUnlocks()
  {
    // The order follows dictionary enumeration.
    var rslt = new string[unlocks.Count];
    int i=0;
    foreach( var kv in unlocks ) {
      rslt[i++] = kv.Key;
    }
    return rslt;
  }

  /// Send notification to registered listeners
  public void NotifyUnlocked( string id )
  {
    if( OnUnlocked != null ) {
      OnUnlocked(id);
    }
  }

  /// Send notifications for any unlocks using the specified pref
  public void NotifyUnlockPrefChanged( string key )
  {
    // Fires for every unlocked entry that uses the key, whether or not it was locked before.
    foreach( var kv in unlocks ) {
      if( kv.Value.prefKey == key ) {
        if( !IsLocked(kv.Key) ) {
          if( OnUnlocked != null ) {
            OnUnlocked(kv.Key);
          }
        }
      }
    }      
  }
}
