/*
 * Sets the GridLayoutGroup's cell size to this object's rect size plus padding, on each axis that
 * is enabled. This runs on Start and again whenever the checked RectTransform reports a change, in
 * edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;



[ExecuteInEditMode]
[RequireComponent(typeof(GridLayoutGroup))]
public class MatchGridToParent : MonoBehaviour {

	GridLayoutGroup _group;
	public GridLayoutGroup Grid {
		get {
			if (_group == null) {
				_group = gameObject.GetComponent<GridLayoutGroup>();
			}
			return _group;
		}
	}

	public bool setHorizSize;
	public bool setVertSize;

	public int xSizePadding;
	public int ySizePadding;

	Vector2 _lastScreenSize;
	bool _dirty;

	// Use this for initialization
	void Start() {
		_lastScreenSize = new Vector2(Screen.width, Screen.height);
		UpdateSize();
	}
	
	// Update is called once per frame
	void Update () {

		// GetComponentInParent checks this object first, so on a UI object this reads its own
		// RectTransform's hasChanged flag.
		if (transform.GetComponentInParent<RectTransform>().hasChanged) {
			Debug.Log("Parent has changed");
			UpdateSize();
		}

	}

	void UpdateSize() {
		RectTransform rTransform = GetComponent<RectTransform>();
		if (rTransform != null) {
			Grid.cellSize = new Vector2(
				setHorizSize ? rTransform.rect.width + xSizePadding : Grid.cellSize.x,
				setVertSize ? rTransform.rect.height + ySizePadding : Grid.cellSize.y
			);
			// Clearing the flag stops the size from being reapplied every frame until the
			// transform changes again.
			rTransform.hasChanged = false;
		}
	}

}
