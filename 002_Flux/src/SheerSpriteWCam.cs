/*
 * Shears a tk2d sprite's mesh sideways each LateUpdate by an angle that follows the sprite's
 * horizontal distance from a tk2d camera, divided by the CameraSystem zoom. Vertices are read from
 * the sprite when the cache is empty, or every frame with updateEveryFrame. They pass through a
 * shear matrix into a reused buffer, which is written back as the sprite's mesh. Nothing runs
 * until camera2D is set and both a tk2dSprite and a CameraSystem instance exist.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSprite)), ExecuteInEditMode]
public class SheerSpriteWCam : MonoBehaviour
{

    public float skewMultiplier;
    public float minSkewX;
    public float maxSkewX;
    public float skewY;
    public float camOffsetter;
    public tk2dCamera camera2D;

    private Transform cameraTransform;
    private tk2dSprite _sprite;
    private bool _didRender;
    public bool clampViewport;
    public bool updateEveryFrame;
    public bool invertSkewDirection;
    private Vector3[] verts;
    private Vector3[] newVerts;

    private float lastPosX = float.PositiveInfinity;
    private float lastPosY = float.PositiveInfinity;
   
    
    void LateUpdate()
    {
        if (camera2D == null)
            return;

        if (cameraTransform == null)
            cameraTransform = camera2D.transform;

        if (_sprite == null)
            _sprite = GetComponent<tk2dSprite>();

        if (_sprite == null || CameraSystem.Instance == null)
            return;

        var camPos = cameraTransform.position;

        var genMesh = updateEveryFrame;

        if (verts == null || verts.Length == 0 || genMesh)
        {
           verts = _sprite.MeshVertices;
        }

        // The output buffer is reallocated only when the vertex count changes, so steady frames
        // allocate nothing.
        if (newVerts == null || newVerts.Length != verts.Length)
            newVerts = new Vector3[verts.Length];

        var viewportWidth = CameraSystem.Instance.zoom;

        // Each world unit of horizontal offset adds 0.052083332 (1/19.2). A sprite 9.6 units right
        // of the camera gives 0.999555, and one 19.2 units further right gives about 2.04.
        var cameraValue = (transform.position.x - camPos.x - 9.6f) * 0.052083332f + 0.999555f;
        var skewRaw = (((cameraValue-0.5f) / viewportWidth) + camOffsetter) * skewMultiplier;
        if (invertSkewDirection)
        {
            skewRaw = -1 * (((( cameraValue-0.5f)  / viewportWidth) + camOffsetter) * skewMultiplier);
        }
        // The clamp bounds the angle in degrees; with minSkewX -10 and maxSkewX 10, a raw value of
        // 25 becomes 10.
        var skew = Mathf.Clamp(skewRaw, minSkewX, maxSkewX);

        Matrix4x4 skewMatrix = Matrix4x4.identity;
        // The angle is converted to radians, so each vertex's x gains its y times that value; y
        // and z stay unchanged.
        skewMatrix.m01 = skew * Mathf.Deg2Rad; // "Skew X" would be m01, "Skew Y" would be m10
        for (int i = 0; i < verts.Length; i++)
        {
            newVerts[i] = skewMatrix.MultiplyPoint3x4(verts[i]);
        }

        _sprite.MeshVertices = newVerts;

    }
}
