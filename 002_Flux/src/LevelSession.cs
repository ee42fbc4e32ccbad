/*
 * Holds one level's info and whether it was completed; the constructor stores the info and calls
 * Restart to clear the flag.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class LevelSession {

    [XmlIgnore]
    public bool didComplete;
    [XmlIgnore]
    public LevelManifest.LevelInfo LevelInfo { get; private set; }

    public LevelSession(LevelManifest.LevelInfo levelInfo)
    {
        LevelInfo = levelInfo;

        Restart();
    }

    public void Restart()
    {
        didComplete = false;
    }
}
