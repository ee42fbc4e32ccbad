/*
 * Sometimes plays a randomly chosen dialog when the spawner fires an arrow. It triggers with
 * roughly triggerChance probability, and only if interrupting is allowed, no dialog system exists,
 * or none is currently playing.
 */
using UnityEngine;

public class ProjectileDialogTrigger : MonoBehaviour
{
    public ProjectileSpawner spawner;

    public string[] dialogs;
    public bool canInterrupt;
    public float triggerChance = 0.5f;

    private void Awake()
    {
        spawner.OnArrowFired += OnArrowFired;
    }

    private void OnArrowFired()
    {
        if (dialogs.Length > 0)
        {
            if (Random.value <= triggerChance)
            {
                if (canInterrupt || !SceneManagerResource<DialogSystem>.Exists || !SceneManagerResource<DialogSystem>.Instance.IsPlaying)
                {
                    SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogs[Random.Range(0, dialogs.Length)]);
                }
            }
        }
    }
}
