using UnityEngine;

[ExecuteInEditMode]
public class FakePerspectiveWCam : MonoBehaviour {

    public float minScale;
    public float maxScale;
    public float camOffsetter;
    public float scaleMultiplier = 1.0f;
    public tk2dCamera camera2D;
    private Transform cameraTransform;
    public bool clampViewport;
    public bool updateEveryFrame;

    private Vector3[] verts;
    private Vector3[] newVerts;
    
    private float lastPosX = float.PositiveInfinity;
    private float lastPosY = float.PositiveInfinity;
    
    void LateUpdate() {
        //calculate each frame in case of camera zoom
        //either have this script be a child of the tk2dcamera or be able to select one in editor
        if (camera2D == null) {
            return; //Can't find anything to skew against...
        }
        if (cameraTransform == null) {
            cameraTransform = camera2D.transform;
        }

        Vector3 pos = cameraTransform.position;

        // Outside play mode the camera system is not consulted and zoom is taken as 1.
        float zoom = Application.isPlaying ? CameraSystem.Instance.zoom : 1.0f;

        Vector3 scale = transform.localScale;

        // Maps the offset from the camera to a 0..1 style value; with the object at camera x plus
        // 9.6, posY is 0.999555.
        float posY = (transform.position.x - pos.x - 9.6f) * 0.0520833317f + 0.999555f; //Imported from the sheer function to simplify calcs        
        // Centres on 0.5 and divides by zoom, so a zoom of 2 halves the swing; clamp keeps it
        // within minScale and maxScale.
        float defaultScale = ((posY - 0.5f) / zoom + camOffsetter) * scaleMultiplier;
                                                                      
        // Only the x scale is driven; y and z keep their authored values.
        scale.x = Mathf.Clamp(defaultScale, minScale, maxScale);

        transform.localScale = scale;

    }
}
