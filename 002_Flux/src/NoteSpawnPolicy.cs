/*
 * Spawns note pickups while any configured note is still eligible, and gives the spawned pickup a
 * random eligible note id. GetPriority rebuilds validNotes on each call and UpdateSpawnedObject
 * draws from that list, so the assignment reflects the latest priority check.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class NoteSpawnPolicy : SpawnPolicy
{
    public GameObject prefab = null;
    public string prefabResourceName = string.Empty;

    [Tooltip("The base priority for the notes spawning")]
    public float basePriority = 1.0f;
    [Tooltip("List of possible note ids to spawn")]
    public string[] notes;
    [Tooltip("If true then only locked notes will spawn")]
    public bool onlySpawnLockedNotes = true;
    [Tooltip("True if the spawned note is considered a secret")]
    public bool isSecret = false;

    /// <summary>
    /// Filled by GetPriority; with onlySpawnLockedNotes it holds only ids that NoteManager reports
    /// as not unlocked.
    /// </summary>
    List<string> validNotes = new List<string>();

    public NoteSpawnPolicy()
    {
    
    }

    public override float GetPriority(GameSession session)
    {
        // The early return skips clearing validNotes, so an earlier list stays in place.
        if (suppressInWulverMode &&
            session != null &&
            session is CampaignSession &&
            (session as CampaignSession).isBeast == true)
        {
            return 0.0f;
        }

        validNotes.Clear();

        if (onlySpawnLockedNotes)
        {
            for (int i = 0; i < notes.Length; ++i)
            {
                if ( !NoteManager.Instance.GetUnlocked(notes[i]))
                {
                    validNotes.Add(notes[i]);
                }
            }
        }
        else
        {
            validNotes.AddRange(notes);
        }

        // An empty notes array, or every note unlocked while only locked ones are allowed, gives
        // zero.
        if (validNotes.Count > 0)
        {
            return basePriority;
        }
        else
        {
            return 0.0f;
        }
    }

    public override bool IsValid(GameSession session)
    {
        return true;
    }

    public override GameObject GetPrefab(GameSession session)
    {
        if (this.prefab == null)
        {
            return Resources.Load(this.prefabResourceName) as GameObject;
        }

        return this.prefab;
    }

    public override void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {
        if (this.validNotes.Count > 0)
        {
            // Pickups without an UnlockPickup component are left unchanged.
            UnlockPickup unlockPickup = spawned.GetComponent<UnlockPickup>();
            if (unlockPickup != null)
            {
                // Range(0, Count) excludes Count, so any eligible id can be chosen.
                unlockPickup.noteId = this.validNotes[UnityEngine.Random.Range(0, this.validNotes.Count)];
                unlockPickup.isSecret = this.isSecret;
            }
        }
    }
}
