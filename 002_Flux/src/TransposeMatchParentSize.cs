/*
 * Each frame, even in edit mode, sets sizeDelta to the parent rect's size with width and height
 * swapped, so 200x100 gives 100x200.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof (RectTransform))]
public class TransposeMatchParentSize : MonoBehaviour
{
	void Update ()
	{
		if (this.transform.parent != null)
		{
			Vector2 size = (this.transform.parent as RectTransform).rect.size;
			float x = size.x;
			size.x = size.y;
			size.y = x;
			
			(this.transform as RectTransform).sizeDelta = size;
		}
	}
}
