/*
 * Flash stops iTween animations on the reveal's object, then queues a fade from transparent white
 * up to white and back; Reset stops them and leaves it transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFlash : MonoBehaviour {
	public ScreenAlphaReveal reveal;
	
	void Awake() {
		if(reveal == null) {
			reveal = GetComponent<ScreenAlphaReveal>();
		}
	}
	
	public virtual void Flash() {
		iTween.Stop(reveal.gameObject);
		reveal.TransitionColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, 0.1f, 0.0f);
		reveal.TransitionColor(Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.2f, 0.1f);
	}
	
	public void Reset() {
		iTween.Stop(reveal.gameObject);
		reveal.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
	}
}
