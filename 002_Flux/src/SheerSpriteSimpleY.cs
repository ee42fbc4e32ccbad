using UnityEngine;
using PathologicalGames;

[ExecuteInEditMode]
[RequireComponent(typeof(tk2dSprite))]
public class SheerSpriteSimpleY : MonoBehaviour {
    //These two just affect the strength of the skew
    public float skewX;
    private tk2dSprite _sprite;
    private bool _didRender;
    public bool skewY = true;

    public bool clampViewport;
    public bool updateEveryFrame;

    private Vector3[] verts;
    private Vector3[] newVerts;
    
    private float updateTime = 0.1f;
    

    //Calculate sizes at the end of the frame
    //Skews the provided frame based off the current skew value specified as a parameter
    //NOTE: Things can get weird if the percent is allowed to go back below 0% (background will break) (since its meant to be a front facing skew at 0%), nor does going above 100% work well (at least for backgrounds) (either scaling/rotation breaks at 99%+)

    void OnWillRenderObject() {
        if (_sprite == null) {
            _sprite = GetComponent<tk2dSprite>();
        }

        if (_sprite == null) {
            return;
        }

        updateTime += Time.unscaledDeltaTime;
        //Only recalculate if an update frame
        bool shouldOverwriteVerts = updateEveryFrame || updateTime > 0.1f;
        
        if(updateTime > 0.1f) { updateTime = 0.0f; }
        
        if (verts == null || verts.Length == 0 || shouldOverwriteVerts) {
            Vector3[] current = _sprite.MeshVertices;
            //Only take the sprite's verts as the base when they are not the ones skewed here last time
            if (verts == null || verts.Length == 0 || !SheerSprite.SameVerts(current, newVerts)) {
                verts = (Vector3[])current.Clone();
            }
        }

        if (newVerts == null || newVerts.Length != verts.Length) {
            newVerts = new Vector3[verts.Length];
        }

        //if camera is lower it bends --
        //Skew is a horizontal matrix (for more info search for Horizontal Skew Matrix) 
        float skewValueX = skewX;
        Matrix4x4 skewMatrix = Matrix4x4.identity;
        //Convert from degrees to radians
        if(skewY) {
            // m10 shears y by x; the else branch shears x by y.
            skewMatrix.m10 = -Mathf.Tan(skewValueX * Mathf.Deg2Rad);
        } else {
            skewMatrix.m01 = -Mathf.Tan(skewValueX * Mathf.Deg2Rad);
        }
        
        //Calculate new verts, can only do it every frame if updateEvery frame is true
        if (shouldOverwriteVerts) {
            for (int i = 0; i < verts.Length; i++) {
                newVerts[i] = skewMatrix.MultiplyPoint3x4(verts[i]);
            }
            _sprite.MeshVertices = newVerts;
        }
    }
}
