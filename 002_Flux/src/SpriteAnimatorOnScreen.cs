/*
 * Enables a tk2dSpriteAnimator only while this object's x position lies strictly inside the
 * camera's horizontal bounds, checking every 0.1 unscaled seconds while manageAnimatorOnScreen is
 * set.
 */
using UnityEngine;

public class SpriteAnimatorOnScreen : MonoBehaviour
{
    public bool manageAnimatorOnScreen = false;
    public tk2dSpriteAnimator animator;

    static int lastCameraCheckFrame = -1;
    /// <summary>
    /// Static, so all instances share the last bounds read from the camera system.
    /// </summary>
    static Vector2 cameraBounds = Vector2.zero;

    Transform myTransform;

    float currentTime = 0;

    void Awake()
    {
        if(animator == null)
        {
            animator = GetComponent<tk2dSpriteAnimator>();
        }
        myTransform = transform;
    }

    void Update()
    {
        if(manageAnimatorOnScreen)
        {
            if (Time.frameCount > lastCameraCheckFrame && CameraSystem.Instance != null)
            {
                cameraBounds = CameraSystem.Instance.GetCameraBounds(-2f);
            }

            currentTime += Time.unscaledDeltaTime;
            if (currentTime >= .1f)
            {
                currentTime = 0;
                Vector3 pos = myTransform.position;
                // cameraBounds.x is used as the left limit and cameraBounds.y as the right one.
                bool enabled = pos.x > cameraBounds.x && pos.x < cameraBounds.y;
                animator.enabled = enabled;
            }
        }
    }
}
