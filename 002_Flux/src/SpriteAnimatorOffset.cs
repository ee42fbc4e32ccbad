/*
 * Restarts the tk2dSpriteAnimator on the same object from frameOffset each time this component is
 * enabled.
 */
using UnityEngine;

[RequireComponent( typeof( tk2dSpriteAnimator ) )]
public class SpriteAnimatorOffset : MonoBehaviour
{
    public int frameOffset;

    void OnEnable()
    {
        var at = GetComponent<tk2dSpriteAnimator>();
        at.PlayFromFrame( frameOffset );
    }
}
