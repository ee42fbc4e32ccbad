/*
 * Serializable settings for one tk2d sprite animation effect: a position override, a z offset,
 * hidden playback state, and an Active property that shows or hides the animator's object.
 */
using UnityEngine;

[System.Serializable]
public class SpriteEffectAnimation
{
    public tk2dSpriteAnimator animator;

    public float zOffset = 0;
    public bool overridePosition;
    public float x;
    public float y;
    [HideInInspector]
    public float time;
    [HideInInspector]
    public float animSpeed = 0;
    [HideInInspector]
    public int frame;
    public float speedFactor = 1;

    public bool Active
    {
        get
        {
            // Reads false without an animator; setting it then does nothing.
            return animator == null ? false : animator.gameObject.activeSelf;
        }
        set
        {
            if (animator != null)
            {
                animator.gameObject.SetActive(value);
            }
        }
    }
}
