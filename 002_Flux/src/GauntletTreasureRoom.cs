/*
 * Runs a timed pause inside a gauntlet area. OnStart and OnReset match the messages
 * GauntletController sends to an area parent. OnStart resets the timer, holds the controller's
 * lockWaves and schedules a wave-clear sound. Update counts down and releases the lock at maxTime,
 * and OnReset removes every pickup left in the room.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

public class GauntletTreasureRoom : MonoBehaviour
{
    public GauntletController controller;
    public GameObject countdownObject;
    public tk2dTextMesh countdownText;

    public float maxTime = 10;
    public float messageSpeed = 1;
    public float messageDelay = 4;

    private float currentTime = 0;
    private float lastTime = 0;

    private int lastCountdownInt = 0;

    // Private Methods
    private IEnumerator ShowMessage()
    {
        yield return new WaitForSeconds(messageDelay);
        MasterAudio.PlaySound("Wave Clear");
    }

    // Use this for initialization
    void Start()
    {

    }

    private void OnReset()
    {
        // Backwards, since a pooled pickup leaves the list as soon as it is despawned.
        for (int i = AIBlackboard.Instance.Pickups.Count - 1; i >= 0; i--)
        {
            Pickup pickup = AIBlackboard.Instance.Pickups[i];
            if (pickup.isPooled)
            {
                PoolManager.Pools[pickup.poolName].Despawn(pickup.transform);
            }
            else
            {
                Destroy(pickup.gameObject);
            }
        }
    }

    private void OnStart()
    {
        currentTime = 0;
        // Timing uses realtimeSinceStartup, so the countdown runs regardless of Time.timeScale.
        lastTime = Time.realtimeSinceStartup;
        lastCountdownInt = Mathf.RoundToInt(maxTime);

        if (countdownText != null)
        {
            countdownText.text = lastCountdownInt.ToString();
        }

        controller.lockWaves = true;

        StartCoroutine(ShowMessage());
    }

    // Update is called once per frame
    void Update()
    {
        float delta = Time.realtimeSinceStartup - lastTime;

        lastTime = Time.realtimeSinceStartup;
        currentTime += delta;

        if (currentTime >= maxTime)
        {
            if (countdownObject != null && countdownObject.activeSelf)
            {
                countdownObject.SetActive(false);
            }
            // The lock is released every frame after the time runs out, which lets an empty enemy
            // list end the wave again.
            controller.lockWaves = false;
        }
        else
        {
            if (countdownObject != null && !countdownObject.activeSelf)
            {
                countdownObject.SetActive(true);
            }

            if (countdownText != null)
            {
                // Rounded remaining seconds; for example, maxTime 10 and currentTime 3.4 give 7.
                // The text is only rewritten when this number changes.
                int countdownInt = Mathf.RoundToInt(maxTime - currentTime);
                if (countdownInt != lastCountdownInt)
                {
                    countdownText.text = countdownInt.ToString();
                    lastCountdownInt = countdownInt;
                }
            }
        }
    }
}
