using UnityEngine;

//Place this script on a parent node of anything which needs to be scaled based on the position of the camera in the scene
//This script is 99% large portion copied from ScaleFromCamera.cs
[ExecuteInEditMode]
public class ScaleFromCamTrans : MonoBehaviour {
    public tk2dCamera camera2D;
    public float multiplyScaleY = 1.0f;
    public float offsetScaleY = 1.0f;
    private float lastPosX = float.PositiveInfinity;
    private float lastPosY = float.PositiveInfinity;

//These states are just to allow pausing since pausing doesnt call update/lateUpdate anymore

    private bool awake = false;

    void LateUpdate() {
        if (camera2D == null) {
            return;
        }
        
        // Y scale follows the camera height: camera y 2 with multiplier 0.5 and offset 1 gives 2.
        lastPosY = camera2D.transform.position.y;
        UpdateLayerScale();
    }

	private void UpdateLayerScale() {
        Vector3 scale = transform.localScale;

        // Recomputed every LateUpdate with no change check.
        scale.y = (lastPosY * multiplyScaleY) + offsetScaleY;

        transform.localScale = scale;
	}
}
