/*
 * On Start, loads each named asset from Resources and instantiates the listed prefabs. Every copy
 * is created at this object's position with no rotation, parented here, and kept in a list.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreloadResources : MonoBehaviour {

    public string[] resourceNames;
    public GameObject[] prefabs;

    private List<GameObject> loadedResources = new List<GameObject>();
    // Use this for initialization
    void Start () 
    {
        for(int iResource = 0; iResource < resourceNames.Length; iResource++)
        {
            GameObject resource  = (GameObject) Resources.Load(resourceNames[iResource]);
            if(resource != null)
            {
                GameObject copy = Object.Instantiate(resource, transform.position, Quaternion.identity) as GameObject;
                // Setting the parent after instantiating keeps the copy's world position.
                copy.transform.parent = transform;
                loadedResources.Add(copy);
            }
            else
            {
                // Resources.Load returns null for a name it cannot find, so that name is logged
                // and skipped while the rest still load.
                Debug.LogError("Failed to preload resource \"" + resourceNames[iResource] + "\"");
            }
        }

	    for(int iPrefab = 0; iPrefab < prefabs.Length; iPrefab++)
        {
            GameObject copy = Object.Instantiate(prefabs[iPrefab], transform.position, Quaternion.identity) as GameObject;
            copy.transform.parent = transform;
            loadedResources.Add(copy);
        }
	}
	
}
