using UnityEngine;

public class FadeTrigger : MonoBehaviour 
{
    // Tags to test.
    public string[] tags;
    public int frameBufferCount = 2;
    /// <summary>
    /// Starts far above frameBufferCount so PlayerTriggered is false until a tagged collider is
    /// first seen.
    /// </summary>
    private int currentFrameCount = 10000;

    // Properties/Indexers

    public bool PlayerTriggered { get { return currentFrameCount < frameBufferCount; } }

    // Private Methods

    private void OnTriggerEnter(Collider other)
    {
        if (HasTags(other.gameObject))
        {
            currentFrameCount = 0;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (HasTags(other.gameObject))
        {
            currentFrameCount = 0;
        }
    }

    private void FixedUpdate()
    {
        // Counted per physics step, not per rendered frame, so the buffer matches the rate of
        // trigger callbacks.
        currentFrameCount++;
    }

    // Have we been triggered by a GameObject with one of the following tags?
    private bool HasTags(GameObject obj)
    {
        for (int i = 0; i < tags.Length; i++)
        {
            if (obj.CompareTag(tags[i])) return true;
        }
        return false;
    }
}
