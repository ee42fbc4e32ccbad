/*
 * Advances the playing dialog each frame when the current line auto-skips, or when skipping is
 * allowed and Attack1 or Jump was pressed this frame; without a playing DialogSystem it does
 * nothing.
 */
using UnityEngine;

public class DialogController : MonoBehaviour
{
    private void Update()
    {
        if (!SceneManagerResource<DialogSystem>.Exists || !SceneManagerResource<DialogSystem>.Instance.IsPlaying)
            return;

        if (SceneManagerResource<DialogSystem>.Instance.AutoSkipLine ||
            (SceneManagerResource<DialogSystem>.Instance.CanSkip &&
            (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Attack1) ||
            SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Jump))))
        {
            SceneManagerResource<DialogSystem>.Instance.IncrementLine();
        }
    }
}
