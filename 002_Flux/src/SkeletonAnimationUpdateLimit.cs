/*
 * Copies limitedUpdateTime onto a SkeletonAnimation, by default once in Start, and falls back to a
 * SkeletonAnimation on the same object when none is assigned.
 */
using UnityEngine;

public class SkeletonAnimationUpdateLimit : MonoBehaviour
{
    public enum LimitType
    {
        Player,
        NonPlayer,
        Fixed,
    }

    public LimitType limitType;
    public SkeletonAnimation skeletonAnimation;
    public float limitedUpdateTime = -1f;
    public bool updateLimitOnStart = true;

    void Start()
    {
        if (skeletonAnimation == null)
        {
            skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        if(updateLimitOnStart)
        {
            UpdateLimit();
        }
    }

    public void UpdateLimit()
    {
        // Only the Fixed type with a positive value changes anything; Player and NonPlayer leave
        // the skeleton as it is.
        if(limitType == LimitType.Fixed && limitedUpdateTime > 0)
        {
            skeletonAnimation.limitedUpdateTime = limitedUpdateTime;
        }
    }
}
