/*
 * Waits a set number of real seconds after start, then logs a timeout and calls
 * LeanTest.overview() if LeanTest's tests have not finished.
 */
using System.Collections;
using UnityEngine;

public class LeanTester : MonoBehaviour
{
    public float timeout = 15f;

    public void Start()
    {
        StartCoroutine(timeoutCheck());
    }

    private IEnumerator timeoutCheck()
    {
        // Real time ignores the time scale, so a paused game still times out.
        float pauseEndTime = Time.realtimeSinceStartup + timeout;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
        if (!LeanTest.testsFinished)
        {
            Debug.Log(LeanTest.formatB("Tests timed out!"));
            LeanTest.overview();
        }
    }
}
