/*
 * Shows an on-screen prompt for this zone while tagged objects are inside and removes it when they
 * leave. Trigger callbacks keep a short-lived target list that each contact refreshes and that is
 * cleared when its 0.1 s hold lapses. Update asks the PromptManager for one prompt when targets
 * appear and none is shown, and keeps the returned id. It destroys the prompt by that id once
 * targets are empty or the component is disabled. promptType picks a fixed text label, an input
 * action prompt tied to an input sensor, or a static prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public class PromptZone : MonoBehaviour
{
    public enum PromptType
    {
        Action,
        Fixed,
        Static
    }
    public PromptType promptType = PromptType.Fixed;
    public StaticPromptType staticPromptType = StaticPromptType.Checkpoint;
    public string label = string.Empty;
    public ActionPromptType actionPromptType = ActionPromptType.Combo;
    public InputManager.ActionType labelAction = InputManager.ActionType.Attack1;
    /// <summary>
    /// Set to LastAction to show a single-action prompt instead of a pair.
    /// </summary>
    public InputManager.ActionType labelAction2 = InputManager.ActionType.Attack2;
    public Vector3 labelOffset = Vector3.zero;
    public string tagFilter = string.Empty;

    /// <summary>
    /// Empty means no prompt is shown. A non-empty value is the handle needed to destroy the
    /// prompt.
    /// </summary>
    private string promptId = string.Empty;
    private List<GameObject> targets = new List<GameObject>();
    private float clearTime = 0f;

    private void OnDisable()
    {
        // Clear the prompt if it's being displayed
        if (!string.IsNullOrEmpty(promptId) && SingletonResource<PromptManager>.Exists)
        {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
            promptId = string.Empty;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            if (!targets.Contains(collider.gameObject))
            {
                targets.Add(collider.gameObject);
            }
            // Each contact restarts the 0.1 s hold, so the list survives as long as stay callbacks
            // keep coming.
            clearTime = 0.1f;
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            if (!targets.Contains(collider.gameObject))
            {
                targets.Add(collider.gameObject);
            }
            clearTime = 0.1f;
        }
    }

    void Update()
    {
        if (targets.Count > 0)
        {
            Vector3 labelPos = transform.position + labelOffset;

            // Displaying prompt
            if (string.IsNullOrEmpty(promptId))
            {
                InputSensor sensor = null;
                // Takes the sensor of the first target that has a HeroBrain with a sensor. Later
                // targets are ignored once one is found.
                for (int i = 0; i < targets.Count; i++)
                {
                    if (sensor == null)
                    {
                        HeroBrain hero = targets[i].GetComponent<HeroBrain>();
                        if (hero != null && hero.characterInput.Sensor != null)
                        {
                            sensor = hero.characterInput.Sensor;
                        }
                    }
                }

                // Fallback when no target is a hero with a sensor: the InputManager's sensor at
                // index 0.
                if (sensor == null)
                {
                    sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
                }

                if (promptType == PromptType.Fixed)
                {
                    // The position is computed once, when the prompt is created. Each create call
                    // passes -1 as its last argument, and removal is handled here through
                    // promptId.
                    promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(label, labelPos, Color.white, -1f);
                }
                else if (promptType == PromptType.Action)
                {
                    if (labelAction2 != InputManager.ActionType.LastAction)
                    {
                        promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(
                            new[] { labelAction, labelAction2 },
                            new[] { false, false },
                            actionPromptType,
                            sensor,
                            labelPos,
                            -1f);
                    }
                    else
                    {
                        promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(labelAction, sensor, labelPos, -1f);
                    }
                }
                else if (promptType == PromptType.Static)
                {
                    promptId = SingletonResource<PromptManager>.Instance.CreateStaticPrompt(staticPromptType, labelPos, -1f);
                }
            }
        }
        else
        {
            // Clear the prompt if something is being displayed
            if (!string.IsNullOrEmpty(promptId))
            {
                SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                promptId = string.Empty;
            }
        }

        // Example: if the last contact is at time t, the list clears near t + 0.1 and the prompt
        // is destroyed on the following Update.
        clearTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
        if (clearTime <= 0f)
        {
            targets.Clear();
        }
    }

    /// <summary>
    /// Editor marker at the label position, so labelOffset can be placed visually.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + labelOffset, 0.25f);
    }
}
