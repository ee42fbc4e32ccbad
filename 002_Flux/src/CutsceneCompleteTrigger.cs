using UnityEngine;

/// <summary>
/// Cutscene complete trigger.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Cutscene Complete Trigger")]
public class CutsceneCompleteTrigger : TriggerBase
{
    /// <summary>
    /// Unity OnEnable.
    /// </summary>
    void OnEnable()
    {
        // LevelController.Instance must exist when this is enabled in play mode.
        if (Application.isPlaying)
        {
            LevelController.Instance.OnCutsceneComplete += OnComplete;
        }
    }

    /// <summary>
    /// Unity OnDisable.
    /// </summary>
    void OnDisable()
    {
        if (LevelController.Instance != null)
        {
            LevelController.Instance.OnCutsceneComplete -= OnComplete;
        }
    }

    void OnComplete()
    {
        // Carries no object, since the completion event has none.
        Trigger(null);
    }
}
