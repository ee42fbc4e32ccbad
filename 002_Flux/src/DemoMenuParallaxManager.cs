/*
 * Once CameraSystem exists, caches the environment camera's transform on first use and passes it
 * to ParallaxManager every frame.
 */
using UnityEngine;

public class DemoMenuParallaxManager : MonoBehaviour {

    private Transform parallaxCameraTransform;

    void Update()
    {
        if (CameraSystem.Instance != null)
        {
            if (parallaxCameraTransform == null)
            {
                parallaxCameraTransform = (CameraSystem.Instance.environmentCamera.transform);
            }
            ParallaxManager.Instance.Update(parallaxCameraTransform);
        }
    }
}
