using UnityEngine;
using PathologicalGames;

[ExecuteInEditMode]
[RequireComponent(typeof(tk2dSprite))]
public class SheerSprite : MonoBehaviour {
    //These two just affect the strength of the skew
    public float skewMultiplier;
    private tk2dSprite _sprite;
    private bool _didRender;
    public float camOffsetter;
    public float minSkewX;
    public float maxSkewX;
    public float skewY;

    public bool clampViewport;
    public bool updateEveryFrame;
    public bool invertSkewDirection;

    private Vector3[] verts;
    private Vector3[] newVerts;

    //Calculate sizes at the end of the frame
    //Skews the provided frame based off the current skew value specified as a parameter
    //NOTE: Things can get weird if the percent is allowed to go back below 0% (background will break) (since its meant to be a front facing skew at 0%), nor does going above 100% work well (at least for backgrounds) (either scaling/rotation breaks at 99%+)

    /*
     * This split up Skew script gives the useres full control over values inputted in the scene.
     * They can change the current skew with any static value as long as its allowed between the 
     * bounds of minSkewX and maxSkewX, which are inclusive values for their respective bounds.
     */

    void OnWillRenderObject() {
        if (_sprite == null) {
            _sprite = GetComponent<tk2dSprite>();
        }

        if (_sprite == null || CameraSystem.Instance == null) {
            return;
        }

        //Only recalculate if an update frame
        bool shouldOverwriteVerts = updateEveryFrame;
        // Base vertices are captured once, and with updateEveryFrame only re-captured when the mesh
        // no longer holds the last skewed output, so the skew is applied to unskewed geometry
        // instead of stacking.
        if(verts == null || verts.Length == 0) {
            verts = _sprite.MeshVertices;
        } else if(shouldOverwriteVerts) {
            Vector3[] currentVerts = _sprite.MeshVertices;
            if(!SameVerts(currentVerts, newVerts)) {
                verts = currentVerts;
            }
        }

        if(newVerts == null || newVerts.Length != verts.Length) {
            newVerts = new Vector3[verts.Length];
        }

        //if camera is lower it bends --
        float zoom = CameraSystem.Instance.zoom;

        // Uses the camera rendering this object, so each camera gets its own skew.
        Vector2 viewportPosition = Camera.current.WorldToViewportPoint(transform.position);
        // Screen centre gives zero before the offset; zoom of 2 halves the change across the
        // screen.
        float currentPercentX = ((viewportPosition.x - 0.5f) / zoom + camOffsetter) * skewMultiplier;
        if(invertSkewDirection) {
            currentPercentX = -1.0f * (((viewportPosition.x - 0.5f) / zoom + camOffsetter) * skewMultiplier);
        }
        // Min and max skew are both inclusive bounds.
        float skewValueX = Mathf.Clamp(currentPercentX, minSkewX, maxSkewX);
        //Skew is a horizontal matrix (for more info search for Horizontal Skew Matrix) 
        Matrix4x4 skewMatrix = Matrix4x4.identity;
        //Convert from degrees to radians
        skewMatrix.m01 = skewValueX * Mathf.Deg2Rad;

        for (int i = 0; i < verts.Length; i++) {
            newVerts[i] = skewMatrix.MultiplyPoint3x4(verts[i]);
        }

        _sprite.MeshVertices = newVerts;
    }

    public static bool SameVerts(Vector3[] a, Vector3[] b) {
        if(a == null || b == null || a.Length != b.Length) {
            return false;
        }
        for (int i = 0; i < a.Length; i++) {
            if(a[i] != b[i]) {
                return false;
            }
        }
        return true;
    }


}
