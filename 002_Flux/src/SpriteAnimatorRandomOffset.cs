/*
 * Restarts the tk2dSpriteAnimator on the same object from a random frame each time this component
 * is enabled.
 */
using UnityEngine;

[RequireComponent( typeof( tk2dSpriteAnimator ) )]
public class SpriteAnimatorRandomOffset : MonoBehaviour
{
    public int minOffset;
    public int maxOffset;

    void OnEnable()
    {
        var at = GetComponent<tk2dSpriteAnimator>();

        // The integer Random.Range excludes maxOffset, so the frame falls between minOffset and
        // maxOffset - 1.
        at.PlayFromFrame( Random.Range( minOffset, maxOffset ) );
    }
}
