/*
 * Counts the spawner's OnArrowFired events and destroys the spawner's game object once the count
 * reaches numVolleys; with numVolleys 1, the first event destroys it.
 */
using UnityEngine;

public class ProjectileSpawnerDestroyer : MonoBehaviour
{
    public ProjectileSpawner spawner;
    private int currentVolley;
    public int numVolleys = 1;



    void Awake()
    {
        if (spawner == null)
            spawner = GetComponent<ProjectileSpawner>();

        if (spawner != null)
            spawner.OnArrowFired += OnArrowFired;
    }

    void OnArrowFired()
    {
        currentVolley++;
        if (currentVolley >= numVolleys)
        {
            Destroy(spawner.gameObject);
        }
    }


}
