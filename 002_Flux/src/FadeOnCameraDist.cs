/*
 * Keeps a CanvasGroup reference and receives Unity's per-camera pre-render callback.
 */
using UnityEngine;

public class FadeOnCameraDist : MonoBehaviour {

	public CanvasGroup canvasGroup;

	void OnWillRenderObject() {

	}

}
