/*
 * Shows an edge-of-screen warning for a target that is outside the oblique camera's view. Each
 * frame it fades its images in and works out the visible area at the target's depth. It hides its
 * panel while the target is inside that area. Otherwise it clamps the target position to the
 * area's border and moves the prompt there.
 */
using UnityEngine;
using UnityEngine.UI;

public class DangerPrompt : MonoBehaviour {
	public RectTransform parentPanel;
    public Graphic[] images;
    public Graphic dangerIcon;
    public bool isPooled = false;
    [HideInInspector]
    public Transform targetObject;
    [HideInInspector]
    public Vector3 targetPosition = Vector3.zero;
    [HideInInspector]
    public Transform playerObject;
    /// <summary>
    /// These are copies made per instance, so changing _Strength on one prompt leaves the shared
    /// materials unchanged.
    /// </summary>
    private Material[] thresholdMats;
    private float threshold = 0f;

    public string poolName = string.Empty;

    private void Awake() {
        thresholdMats = new Material[images.Length];
        for (int i = 0; i < images.Length; i++) {
            thresholdMats[i] = Instantiate(images[i].material);
            images[i].material = thresholdMats[i];
            thresholdMats[i].SetFloat("_Strength", 0f);
        }

        parentPanel.gameObject.SetActive(true);
    }

    private void Start() {
        // Starts slightly shrunk so the punch tween has a visible change to animate.
        dangerIcon.transform.localScale = Vector3.one * 0.98f;
        LeanTween.scale(dangerIcon.gameObject, Vector3.one, 0.25f).setDelay(0.1f).setEase(LeanTween.punch);
    }

    /// <summary>
    /// Reset for pooled reuse, so a reused prompt fades in again as a new one does.
    /// </summary>
    private void OnSpawned() {
        threshold = 0f;
        for (int i = 0; i < images.Length; i++) {
            thresholdMats[i].SetFloat("_Strength", 0f);
        }

        parentPanel.gameObject.SetActive(true);
        LeanTween.cancel(dangerIcon.gameObject);
        LeanTween.scale(dangerIcon.gameObject, Vector3.one, 0.25f).setDelay(0.1f).setEase(LeanTween.punch);
    }

    private void Update() {
        // Rises at 8 per second, so it reaches full in 0.125 s. The images reach full alpha at
        // 0.5, about 0.06 s in, while the icon alpha follows the threshold itself.
        threshold = Mathf.Clamp01(threshold + TimeUtils.GetDeltaTime(TimeScaleType.World) * 8f);
        if (threshold > 1f) {
            threshold = 1f;
        }

        for (int i = 0; i < thresholdMats.Length; i++) {
            thresholdMats[i].SetFloat("_Strength", threshold);
        }

        for (int i = 0; i < images.Length; i++) {
            images[i].SetAlpha(Mathf.Clamp01(threshold * 2f));
        }
        dangerIcon.SetAlpha(threshold);

        if (CameraSystem.Instance != null) {
            // Without a target transform the fixed targetPosition is used, and the same value
            // stands in for a missing player.
            Vector3 worldPosition = (targetObject == null) ? targetPosition : targetObject.position;

            Vector3 playerPosition = (playerObject == null) ? targetPosition : playerObject.position;

            bool isInView = true;

            float cameraOrthographicSize = CameraSystem.Instance.obliqueCamera.CameraSettings.orthographicSize;
            float distanceToTarget = Mathf.Abs(CameraSystem.Instance.obliqueCamera.transform.position.z - worldPosition.z);
            // Moves the view centre up by distance times tan(90° minus the camera angle); for
            // example, an angle of 45 at distance 10 gives an offset of 10.
            float heightOffset = distanceToTarget * Mathf.Tan((90f - CameraSystem.Instance.obliqueCameraAngle) * Mathf.Deg2Rad);
            float cameraPositionX = CameraSystem.Instance.obliqueCamera.transform.position.x;
            float cameraPositionY = CameraSystem.Instance.obliqueCamera.transform.position.y + heightOffset;
            // The half-width is orthographicSize and the half-height is orthographicSize divided
            // by aspect, each inset 1.5 units. For example, with size 10 and aspect 2 the limits
            // are ±8.5 by ±3.5 around the centre.
            float leftLimit = cameraPositionX - cameraOrthographicSize + 1.5f;
            float rightLimit = cameraPositionX + cameraOrthographicSize - 1.5f;
            float bottomLimit = cameraPositionY - cameraOrthographicSize / CameraSystem.Instance.ObliqueCameraBase.aspect + 1.5f;
            float topLimit = cameraPositionY + cameraOrthographicSize / CameraSystem.Instance.ObliqueCameraBase.aspect - 1.5f;

            if (worldPosition.x < leftLimit) {
                worldPosition.x = leftLimit;
                isInView = false;
            } else if (worldPosition.x > rightLimit) {
                worldPosition.x = rightLimit;
                isInView = false;
            }

            if (worldPosition.y < bottomLimit) {
                worldPosition.y = bottomLimit;
                isInView = false;
            } else if (worldPosition.y > topLimit) {
                worldPosition.y = topLimit;
                isInView = false;
            }

            // While the target is in view, the prompt is hidden and its position is left
            // unchanged.
            if (isInView) {
                if (parentPanel.gameObject.activeSelf) {
                    parentPanel.gameObject.SetActive(false);
                }
            } else {
                if (!parentPanel.gameObject.activeSelf) {
                    parentPanel.gameObject.SetActive(true);
                }

                // Takes the lower z of the target and the player, then moves the prompt a further
                // 0.01 lower.
                if (playerPosition.z < worldPosition.z) {
                    worldPosition.z = playerPosition.z;
                }

                worldPosition.z -= 0.01f;
                transform.position = worldPosition;
            }
        }
    }
}
