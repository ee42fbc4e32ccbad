/*
 * Picks one spawn policy by weighted random choice. The candidates are this group's own policies
 * plus those of every ancestor group reached through parentNames. Ancestors are resolved by name
 * through SpawnPolicyManager on first use, walked breadth-first and cached in fullGroups. The
 * cache is cleared in Start, and again whenever a parent name fails to resolve, so the next
 * SelectPolicy call rebuilds it. SelectPrefab turns the chosen policy into a prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnPolicyGroup : MonoBehaviour
{
	public string					groupName = string.Empty;

    public string[]                 parentNames;
    public SpawnPolicy[]	        spawns;

    /// <summary>
    /// Holds this group followed by its ancestors in breadth-first order; SelectPolicy builds it
    /// lazily, and it is not serialized.
    /// </summary>
    [NonSerialized] private List<SpawnPolicyGroup>  fullGroups;

    [ContextMenu("Fill Spawn List")]
    public void FillSpawns()
    {
		List<SpawnPolicy> temp = new List<SpawnPolicy>();
		// Only direct children are scanned, in hierarchy order; children without a SpawnPolicy
		// component are skipped.
		for(int j = 0; j < transform.childCount; ++j)
		{
			SpawnPolicy p = transform.GetChild(j).GetComponent<SpawnPolicy>();
			if (p != null)
				temp.Add(p);
		}
		spawns = temp.ToArray();
    }

    public bool HasParent { get { return (parentNames.Length > 0); } }

    public GameObject SelectPrefab(GameSession session)
    {
		SpawnPolicy selected = SelectPolicy(session);
        if (selected != null)
            return selected.GetPrefab(session);

        return null;
    }

    void Start()
    {
        // Force a re-evaluation of inheritance lists
        fullGroups = null;
    }

    public virtual SpawnPolicy SelectPolicy(GameSession session)
    {
		bool incomplete = false;
		if (fullGroups == null || fullGroups.Count == 0)
        {
            // First time seeing this group, walk the tree
            fullGroups = new List<SpawnPolicyGroup>();
            List<SpawnPolicyGroup> toProcess = new List<SpawnPolicyGroup>();
            toProcess.Add(this);

            while (toProcess.Count > 0)
            {
                // Always process from front of the list
                SpawnPolicyGroup g = toProcess[0];
                toProcess.RemoveAt(0);

                fullGroups.Add(g);
                if (g.parentNames.Length > 0)
                {
                    for (int j = 0; j < g.parentNames.Length; ++j)
                    {
                        SpawnPolicyGroup parent = SpawnPolicyManager.Instance.GetPolicyGroup(g.parentNames[j]);
                        if (parent != null)
                        {
                            // A group that is already queued or visited is not added again, so a
                            // cycle ends the walk and an ancestor shared by two parents is counted
                            // only once.
                            if (fullGroups.Contains(parent) || toProcess.Contains(parent))
                            {
                                Debug.LogWarning("Possible inheritance cycle detected from " + g.groupName + " > " + parent.groupName);
                            }
                            else
                                toProcess.Add(parent);
                        } 
                        else
                        {
                            // While the manager is still loading, every lookup returns null, so
                            // parents are dropped and the list is rebuilt on the next call.
                            incomplete = true;
                            Debug.LogError("Failed to find \"" + g.parentNames[j] + "\" in spawn policy manager");
                        }
                    }
                }
            }
        }

        // Weighted pick example: with valid priorities 1 and 3, total is 4; a target of 2.5 passes
        // the first policy (seen 1) and lands on the second (seen 4). If nothing is valid or every
        // priority is zero, total stays 0 and selected remains null.
        float total = 0;
        for(int j = 0; j < fullGroups.Count; ++j)
        {
            for(int k = 0; k < fullGroups[j].spawns.Length; ++k)
            {
                if ( fullGroups[j].spawns[k].IsValid(session) )
                    total += fullGroups[j].spawns[k].GetPriority(session);
            }
        }

        SpawnPolicy selected = null;
        float target = UnityEngine.Random.Range(0, total);
        float seen = 0.0f;
        for (int j = 0; j < fullGroups.Count && selected == null; ++j)
        {
            for (int k = 0; k < fullGroups[j].spawns.Length; ++k)
            {
                if (fullGroups[j].spawns[k].IsValid(session))
                {
                    seen += fullGroups[j].spawns[k].GetPriority(session);
                    if ( target < seen )
                    {
                        selected = fullGroups[j].spawns[k];
                        break;
                    }
                }
            }
        }

		// The cache is cleared only after the pick, so this call uses the partial list and the
		// next call rebuilds it in full.
		if (incomplete)
			fullGroups = null;
		return selected;
	}
}
