/*
 * Builds an eight-direction outline for UI graphics. The shadow base class hands the mesh's
 * triangle vertices to an overridable method and then rebuilds the mesh from them, and the outline
 * adds eight offset, recolored copies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModifiedShadow : Shadow {

	protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y) {
		var neededCapacity = verts.Count + end - start;
		if (verts.Capacity < neededCapacity) {
			verts.Capacity = neededCapacity;
		}
		for (int i = start; i < end; ++i) {
			UIVertex vt;
			vt = verts[i];
			// Appends an unchanged copy of the vertex and turns slot i into the offset, recolored
			// shadow, so the shadows come before the originals.
			verts.Add(vt);
			Vector3 v = vt.position;
			v.x += x;
			v.y += y;
			vt.position = v;
			var newColor = color;
			if (useGraphicAlpha) {
				newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
			}
			vt.color = newColor;
			verts[i] = vt;
		}
	}

	public override void ModifyMesh(VertexHelper vh) {
		if (!IsActive())
			return;

		List<UIVertex> output = new List<UIVertex>();
		vh.GetUIVertexStream(output);

		ModifyVertices(output);

		vh.Clear();
		vh.AddUIVertexTriangleStream(output);
	}

	public virtual void ModifyVertices(List<UIVertex> verts) { }
}

public class Outline8 : ModifiedShadow {

	public Outline8() { }

	public override void ModifyVertices(List<UIVertex> verts) {
		if (!IsActive())
			return;
		verts.Capacity = verts.Count * 9;
		int originalCount = verts.Count;
		int start = 0;
		// Each pass works on the originals appended by the previous pass, so the list ends as
		// eight shadows followed by the originals.
		for (int y=-1; y <= 1; ++y) {
			for (int x=-1; x <= 1; ++x) {
				if (x == 0 && y == 0)
					continue;
				int end = start + originalCount;
				ApplyShadow(verts, effectColor, start, end, effectDistance.x * x, effectDistance.y * y);
				start = end;
			}
		}
	}
}
