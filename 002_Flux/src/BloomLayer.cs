/*
 * A component that also runs in edit mode, holds a reference to a second camera, and has an
 * image-effect hook with an empty body.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BloomLayer : MonoBehaviour {
	public Camera copyCamera;

	void OnRenderImage(RenderTexture src, RenderTexture dst) {
	}
}
