/*
 * Keeps typed preferences (int, float, bool, string) in an in-memory Hashtable keyed by string,
 * and saves them to one binary file per ID under the persistent data path. LoadFromFile sets the
 * ID and replaces the table from that file through LoadFromBytes. The Set methods, the Get
 * overloads that take a default, and the delete methods change the table and mark it changed, and
 * Flush writes the output of Serialize only while that mark is set. Serialize and LoadFromBytes
 * share one layout: magic number, version, item count, then a type code, key and value for each
 * item.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using System.Globalization;

public class PlayerPrefs2 {

    /// <summary>
    /// The numeric values of these members are the type codes stored in the file, so reordering
    /// them would misread saved data.
    /// </summary>
    public enum PropertyType
    {
        Int,
        Float,
        Bool,
        String,
        Unknown
    }
   
    /// <summary>
    /// Holds boxed int, float, bool or string values; the int, float and bool getters unbox with
    /// casts, so reading a key as a type other than the one it was stored with throws
    /// InvalidCastException.
    /// </summary>
    private Hashtable playerPrefsHashtable = new Hashtable(1024);
    /// <summary>
    /// Set by every change to the table, and Flush writes only while it is true; only the
    /// PrefsTable setter clears it.
    /// </summary>
    private bool hashTableChanged = false;
    private string prefsId = string.Empty;

    /// <summary>
    /// When true, Flush stamps lastWriteKey with the current UTC time before writing, so the stamp
    /// is saved along with the other entries.
    /// </summary>
    public bool storeLastWriteTime = true;
    public readonly static string fileNamePrefix = @"/PlayerPrefs";
    public readonly static string lastWriteKey = "__RESERVED_LAST_WRITE";
    /// <summary>
    /// Must be the first int32 of any buffer that LoadFromBytes accepts.
    /// </summary>
    public const int magicNumber = 1337;
    public const int versionNumber = 1;

    public Hashtable PrefsTable
    {
        get { return this.playerPrefsHashtable; }
        // Replacing the table clears the changed flag, so Flush skips writing until a later
        // change.
        set { this.playerPrefsHashtable = value; this.hashTableChanged = false; }
    }
    public string ID
    {
        get { return this.prefsId; }
        set { this.prefsId = value; }
    }

    public string GetFileName(string id)
    {
		// With the ID "save" this gives <persistentDataPath>/PlayerPrefs_save.txt; the contents
		// are binary despite the extension.
		return Application.persistentDataPath + fileNamePrefix + "_" + id + ".txt";
    }

    public void LoadFromFile(string id)
    {
        // The ID is stored before the file check, so a later Flush writes to this ID's file even
        // when no file existed and the table was left as it was.
        this.prefsId = id;
        string fileName = GetFileName(this.prefsId);
        Debug.Log("PlayerPrefs2.LoadFromFile: " + fileName);
        if (File.Exists(fileName))
        {
            // load the prefs data from a local file
            using (FileStream fIn = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] data = new byte[fIn.Length];
                fIn.Read(data, 0, data.Length);
                LoadFromBytes(data);
            }
        }
    }
    public bool LoadFromBytes(byte[] data, int bytesToRead = -1)
    {
        // Because the table is cleared first, a buffer with the wrong magic number leaves it empty
        // and returns false.
        this.playerPrefsHashtable.Clear();
        // A positive bytesToRead limits reading to that many leading bytes; zero or a negative
        // value uses the whole array.
        MemoryStream ms = new MemoryStream(data, 0, bytesToRead > 0?bytesToRead : data.Length);
        using (BinaryReader binaryIn = new BinaryReader(ms))
        {
            int magic = binaryIn.ReadInt32();
            if (magic != magicNumber)
            {
                Debug.LogError("PlayerPrefs2.LoadFromBytes buffer is not the correct format!");
                return false;
            }
            int version = binaryIn.ReadInt32();
            int numItems = binaryIn.ReadInt32();
            for (int i = 0; i < numItems; i++)
            {
                int itemType = binaryIn.ReadInt32();
                // Keys and string values use the length-prefixed string format that BinaryWriter
                // and BinaryReader share.
                string key = binaryIn.ReadString();
                switch ((PropertyType)itemType)
                {
                    case PropertyType.Int:
                        {
                            int value = binaryIn.ReadInt32();
                            // Hashtable.Add throws on a key that is already present, so a buffer
                            // with a duplicate key stops loading partway.
                            this.playerPrefsHashtable.Add(key, value);
                        }
                        break;
                    case PropertyType.Bool:
                        {
                            bool value = binaryIn.ReadBoolean();
                            this.playerPrefsHashtable.Add(key, value);
                        }
                        break;
                    case PropertyType.Float:
                        {
                            float value = binaryIn.ReadSingle();
                            this.playerPrefsHashtable.Add(key, value);
                        }
                        break;                    
                    case PropertyType.String:
                        {
                            string value = binaryIn.ReadString();
                            this.playerPrefsHashtable.Add(key, value);
                        }
                        break;
                }
            }
        }
        // Loading does not set the changed flag itself, so loading and then calling Flush writes
        // nothing unless the flag was already set.
        return true;
    }
    public void DeleteFile(string userId)
    {
        string fileName = GetFileName(userId);
        if( File.Exists( fileName))
        {
            File.Delete(fileName);
        }
    }
    public bool HasKey(string key)
    {
        return this.playerPrefsHashtable.ContainsKey(key);
    }
    
    /// <summary>
    /// Adds or overwrites, and marks the table changed even when the value is the same; SetInt,
    /// SetFloat and SetBool follow the same pattern.
    /// </summary>
    public void SetString(string key, string value)
    {
        if (!this.playerPrefsHashtable.ContainsKey(key))
        {
            this.playerPrefsHashtable.Add(key, value);
        }
        else
        {
            this.playerPrefsHashtable[key] = value;
        }
        this.hashTableChanged = true;
    }
    public void SetInt(string key, int value)
    {
        if (!this.playerPrefsHashtable.ContainsKey(key))
        {
            this.playerPrefsHashtable.Add(key, value);
        }
        else
        {
            this.playerPrefsHashtable[key] = value;
        }
        this.hashTableChanged = true;
    }
    public void SetFloat(string key, float value)
    {
        if (!this.playerPrefsHashtable.ContainsKey(key))
        {
            this.playerPrefsHashtable.Add(key, value);
        }
        else
        {
            this.playerPrefsHashtable[key] = value;
        }
        this.hashTableChanged = true;
    }
    public void SetBool(string key, bool value)
    {
        if (!this.playerPrefsHashtable.ContainsKey(key))
        {
            this.playerPrefsHashtable.Add(key, value);
        }
        else
        {
            this.playerPrefsHashtable[key] = value;
        }
        this.hashTableChanged = true;
    }

    public string GetString(string key)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            // Any stored type comes back through ToString, so an int 5 returns "5"; a missing key
            // returns an empty string and adds nothing.
            return this.playerPrefsHashtable[key].ToString();
        }
        return string.Empty;
    }
    /// <summary>
    /// Unlike the one-argument getters, a missing key is stored with the default and marks the
    /// table changed, so the next Flush saves it; the int, float and bool overloads do the same.
    /// </summary>
    public string GetString(string key, string defaultValue)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return this.playerPrefsHashtable[key].ToString();
        }
        else
        {
            this.playerPrefsHashtable.Add(key, defaultValue);
            this.hashTableChanged = true;
            return defaultValue;
        }
    }    
    public int GetInt(string key)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (int)this.playerPrefsHashtable[key];
        }
        return 0;
    }
    public int GetInt(string key, int defaultValue)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (int)this.playerPrefsHashtable[key];
        }
        else
        {
            this.playerPrefsHashtable.Add(key, defaultValue);
            this.hashTableChanged = true;
            return defaultValue;
        }
    }

    public float GetFloat(string key)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (float)this.playerPrefsHashtable[key];
        }
        return 0.0f;
    }
    public float GetFloat(string key, float defaultValue)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (float)this.playerPrefsHashtable[key];
        }
        else
        {
            this.playerPrefsHashtable.Add(key, defaultValue);
            this.hashTableChanged = true;
            return defaultValue;
        }
    }

    public bool GetBool(string key)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (bool)this.playerPrefsHashtable[key];
        }
        return false;
    }
    public bool GetBool(string key, bool defaultValue)
    {
        if (this.playerPrefsHashtable.ContainsKey(key))
        {
            return (bool)this.playerPrefsHashtable[key];
        }
        else
        {
            this.playerPrefsHashtable.Add(key, defaultValue);
            this.hashTableChanged = true;
            return defaultValue;
        }
    }

    /// <summary>
    /// A missing key, or a value of any type other than the four supported ones, gives Unknown.
    /// </summary>
    public PropertyType GetPropertyType(string key)
    {
        if(this.playerPrefsHashtable.ContainsKey(key))
        {
            object value = this.playerPrefsHashtable[key];
            if (value is int)
            {
                return PropertyType.Int;
            }
           else if (value is float)
            {
                return PropertyType.Float;
            }
            else if (value is string)
            {
                return PropertyType.String;
            }
            else if (value is bool)
            {
                return PropertyType.Bool;
            }
        }
        return PropertyType.Unknown;
    }

    public void DeleteKey(string key)
    {
        this.playerPrefsHashtable.Remove(key);
        this.hashTableChanged = true;
    }

    public void DeleteAll()
    {
        this.playerPrefsHashtable.Clear();
        this.hashTableChanged = true;
    }

    public byte[] Serialize()
    {
        using (MemoryStream ms = new MemoryStream(1024))
        {
            BinaryWriter writer = new BinaryWriter(ms);
            
            // first is a magic number
            writer.Write((int)magicNumber);
            
            // Next write the version
            writer.Write((int)versionNumber);
            // write the number of objects in the table
            writer.Write((int)this.playerPrefsHashtable.Count);

            IDictionaryEnumerator ide = this.playerPrefsHashtable.GetEnumerator();
            while (ide.MoveNext())
            {
                if (ide.Value is int)
                {
                    writer.Write((int)PropertyType.Int);
                    // Each entry is written as type code, key and value, the order LoadFromBytes
                    // reads back; keys are cast to string, so a non-string key throws.
                    writer.Write((string)ide.Key);
                    writer.Write((int)ide.Value);
                }
                else if (ide.Value is float)
                {
                    writer.Write((int)PropertyType.Float);
                    writer.Write((string)ide.Key);
                    writer.Write((float)ide.Value);
                }
                else if (ide.Value is string)
                {
                    writer.Write((int)PropertyType.String);
                    writer.Write((string)ide.Key);
                    writer.Write((string)ide.Value);
                }
                else if (ide.Value is bool)
                {
                    writer.Write((int)PropertyType.Bool);
                    writer.Write((string)ide.Key);
                    writer.Write((bool)ide.Value);
                }
            }

            // Closing the writer also closes the MemoryStream, but ToArray still works on a closed
            // MemoryStream, so the bytes are returned intact.
            writer.Close();
            return ms.ToArray();
        }
    }
    public void Flush()
    {
        if (this.hashTableChanged)
        {
            if (this.storeLastWriteTime)
            {
                // The invariant culture keeps the stamp's format independent of the device's
                // regional settings.
                SetString(lastWriteKey, DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo));
            }

            string fileName = GetFileName(this.prefsId);
            Debug.Log("PlayerPrefs2.Flush: " + fileName);
            // save the prefs data To a local file
            using (FileStream fOut = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // FileMode.Create truncates any existing file, so each flush replaces the whole
                // file with the full table.
                byte[] data = Serialize();
                fOut.Write(data, 0, data.Length);
            }
        } 
    }
}
