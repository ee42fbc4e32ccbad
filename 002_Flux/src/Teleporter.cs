using UnityEngine;
using System;
using PathologicalGames;

/// <summary>
/// Hides the source, then after the delay places it 2.5 units beside the target on the nav mesh,
/// shows it and removes itself.
/// </summary>
public class Teleporter : MonoBehaviour
{
    [HideInInspector]
    public float delay;                 // This is the delay before the teleport action should happen
    [HideInInspector]
    public GameObject source;           // This is the spawned object that actually gets its position changed
    [HideInInspector]
    public Transform target;            // This is the target this component uses to figure out where to move the clone to at time of teleport
    [HideInInspector]
    public TimeScaleType timeScaleType = TimeScaleType.Enemy;

    private void Start()
    {
        source.SetActive(false);
    }

    private void Update()
    {
        delay -= TimeUtils.GetDeltaTime(timeScaleType);

        if (delay <= 0.0f)
        {
            // With no hero at the target, the side is picked at random.
            Vector3 offset = Vector3.right * 2.5f;
            if (UnityEngine.Random.value < 0.5f)
            {
                offset = -offset;
            }

            HeroBrain brain = target.GetComponent<HeroBrain>();
            if (brain != null)
            {
                // Behind a hero: opposite to the direction it faces, so facing right puts the
                // source 2.5 units to the left.
                offset = brain.characterController.CurrentDirection >= 0 ? -Vector3.right : Vector3.right;
                offset *= 2.5f;
            }

            Vector3 pos = target.position + offset;

            Vector3 navPos = Vector3.zero;
            if (NavUtils.GetNearestPosition(pos, 0.5f, int.MaxValue, out navPos))
            {
                source.transform.position = navPos;
            }
            else
            {
                // Tries the mirrored side, and if neither side finds the nav mesh within 0.5
                // units, lands on the target itself.
                pos = target.position - offset;
                if (NavUtils.GetNearestPosition(pos, 0.5f, int.MaxValue, out navPos))
                {
                    source.transform.position = navPos;
                }
                else
                {
                    source.transform.position = target.position;
                }
            }

            source.SetActive(true);
            // Receivers are optional; OnTeleportComplete runs after the source is active again.
            source.SendMessage("OnTeleportComplete", SendMessageOptions.DontRequireReceiver);

            Destroy(gameObject);
        }
    }
}
