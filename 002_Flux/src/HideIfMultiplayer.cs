/*
 * Removes its object, by destroying or deactivating it as destroyObject selects, once the level
 * has more than one player. It checks on enable and then every quarter second of real time, so it
 * still reacts while game time is scaled or paused.
 */
using UnityEngine;
using System.Collections;

public class HideIfMultiplayer : MonoBehaviour {
    public bool destroyObject = true;

    void OnEnable()
    {
        Check();
        StartCoroutine("CheckOverTime");
    }

    void OnDisable()
    {
        StopCoroutine("CheckOverTime");
    }

    void Check()
    {
        if (LevelController.Instance != null && LevelController.Instance.PlayerCount > 1)
        {
            if (destroyObject)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    IEnumerator CheckOverTime()
    {
        while (true)
        {
            float startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - startTime < 0.25f)
            {
                yield return null;
            }

            Check();
        }
    }
}
