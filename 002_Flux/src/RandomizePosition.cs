/*
 * From the context menu, scatters the direct children to random local x and y positions between
 * min and max, keeping each child's z. While the object is selected, it outlines that range as a
 * rectangle.
 */
using UnityEngine;

public class RandomizePosition : MonoBehaviour {
    public Vector2 min, max;

	[ContextMenu("Randomize")]
	public void Randomize ()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
			t.localPosition = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), t.localPosition.z);
        }
	}
    void OnDrawGizmosSelected()
    {
        Vector3 pos = transform.position;
        Vector3 topLeft, topRight, bottomLeft, bottomRight;
        topLeft = topRight = bottomLeft = bottomRight = pos;
        topLeft.y = topRight.y = max.y;
        bottomLeft.y = bottomRight.y = min.y;
        topLeft.x = bottomLeft.x = min.x;
        topRight.x = bottomRight.x = max.x;

        // TransformPoint maps the corners through this object's position, rotation and scale, so
        // the outline lands where the children's local ranges fall.
        topLeft = transform.TransformPoint(topLeft);
        topRight = transform.TransformPoint(topRight);
        bottomLeft = transform.TransformPoint(bottomLeft);
        bottomRight = transform.TransformPoint(bottomRight);

        Gizmos.DrawLine(topLeft, bottomLeft);
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
    }
   
}
