/*
 * In Start, moves the object and all its children onto the foreground layer. It also repositions
 * the object so the foreground camera shows it at the same screen point as the oblique camera,
 * keeping its z. Each step has its own flag, and the reposition also needs CameraSystem.Instance.
 */
using UnityEngine;

public class TransformToForeground : MonoBehaviour {

    public bool changePosition = true;
    public bool changeLayer = true;

    public string foregroundLayer = "Foreground";

    bool updatePosition = false;

    Camera mainCamera;
    Camera foregroundCamera;

    void Start() {
        if (changeLayer) {
            UpdateLayers(transform);
        }

        if (changePosition && CameraSystem.Instance != null) {
            mainCamera = CameraSystem.Instance.obliqueCamera.GetComponent<Camera>();
            foregroundCamera = CameraSystem.Instance.foregroundCamera.GetComponent<Camera>();
            // The position goes from world to screen through the main camera, then from screen
            // back to world through the foreground camera; the screen point's z is the depth from
            // the main camera, and the original z is restored afterwards.
            Vector3 wsPos = mainCamera.WorldToScreenPoint(transform.position);
            Vector3 newPos = foregroundCamera.ScreenToWorldPoint(wsPos);
            newPos.z = transform.position.z;
            transform.position = newPos;
        }

        FollowWithOffset fwo = GetComponent<FollowWithOffset>();
        if (fwo != null) {
            updatePosition = true;
        }
    }

    void LateUpdate() {
        if (updatePosition && changePosition) {

        }
    }

    /// <summary>
    /// The recursion sets every descendant before the object itself, and all of them get the same
    /// named layer.
    /// </summary>
    void UpdateLayers(Transform t) {
        for (int i = 0; i < t.childCount; i++) {
            UpdateLayers(t.GetChild(i));
        }

        t.gameObject.layer = LayerMask.NameToLayer(foregroundLayer);
    }
}
