/*
 * Scrolls the object along local x at a constant linear speed in an endless loop driven by iTween.
 * When a move completes, the object jumps to spawnPoint and the move starts again.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSprite))]
public class TransformMoveRepeat : MonoBehaviour
{
    public float speed;
    public tk2dSprite sprite;

    public float endPoint = -24.4f;
    public float spawnPoint = 134.4f;

    void Awake()
    {
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<tk2dSprite>();
        }
    }

    void Start()
    {
        if (sprite == null)
        {
            return;
        }

        StartMovement();
    }

    void StartMovement()
    {
        // The target x is offset by the sprite's half-width. For example, endPoint -24.4 with
        // extents.x 2 gives -26.4.
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", endPoint - sprite.GetBounds().extents.x,
            "easetype", iTween.EaseType.linear,
            "speed", speed,
            "islocal", true,
            "oncompletetarget", gameObject,
            "oncomplete", "OnMoveComplete"
        ));
    }

    void OnMoveComplete()
    {
        Vector3 newPos = transform.localPosition;
        // The restart x is offset the other way, so spawnPoint 134.4 with extents.x 2 gives 136.4.
        newPos.x = spawnPoint + sprite.GetBounds().extents.x;
        transform.localPosition = newPos;
        StartMovement();
    }
}
