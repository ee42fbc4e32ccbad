using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ParallaxLayer : MonoBehaviour {
	public float scrollScaleX = 1;
	public float scrollScaleY = 1;
	public float offsetX;
	public float offsetY;
	public bool scaleLayer;
	private Transform cachedTransform;
	
	private float lastPosX = float.PositiveInfinity;
	private float lastPosY = float.PositiveInfinity;

	private bool canUpdate = true;

	public Transform CachedTransform {
		get{
			if (cachedTransform == null) {
				cachedTransform = transform;
			}
			return cachedTransform;
		}
	}

	public bool CanUpdate {
		get{ return canUpdate; }
	}
	
	void Awake () {
		// Registration happens once in Awake; disabling only pauses the layer through canUpdate.
		ParallaxManager.Instance.RegisterLayer(this);
	}

	void OnEnable() {
		canUpdate = true;
	}

	void OnDisable() {
		canUpdate = false;
	}
}

public class ParallaxManager {
	// Lets not inflate our static memory with 1 public field, this wont 'break' anyone but it will follow the pattern from the rest of the project better
	private static ParallaxManager _inst = null;
	/// <summary>
	/// Plain lazily created singleton, not a MonoBehaviour, so the layer list survives scene loads
	/// until ClearLayers is called.
	/// </summary>
	public static ParallaxManager Instance {
		get {
			if (_inst == null) {
				_inst = new ParallaxManager();
			}

			return _inst;
		}
	}
	
	List<ParallaxLayer> _layers = new List<ParallaxLayer>();

	private float lastCameraX = float.MinValue;
	private float lastCameraY = float.MinValue;
	
	private float currentTime = 0.0f;
	private bool hasUpdated = false;
	
	public void RegisterLayer(ParallaxLayer layer) {
		// Guards against duplicate registration.
		if (!_layers.Contains(layer)) {
			_layers.Add(layer);
		}
	}

	public void UnregisterLayer(ParallaxLayer layer) {
		_layers.Remove(layer);
	}

	public void ClearLayers() {
		_layers.Clear();
	}

	public void Update(Transform cameraTransform) {
		Vector3 pos = cameraTransform.position;
		currentTime += Time.unscaledDeltaTime;

		//Only update every 1/15th of a second
		if (currentTime < (1.0f / 15.0f) && Mathf.Abs(pos.x - lastCameraX) <= 0.01f && Mathf.Abs(pos.y - lastCameraY) <= 0.01f && hasUpdated) {
			return;
		}
		
		// The index only advances when no destroyed layer was removed at it.
		for(int i = 0; i < _layers.Count; ) {  
			if (_layers[i] == null) {
				_layers.RemoveAt(i);
				continue;
			}
			
			if(_layers[i].enabled && _layers[i].CanUpdate) {
				ParallaxLayer layer = _layers[i];

				float camX = pos.x + layer.offsetX;
				float camY = pos.y + layer.offsetY;

				Transform trans = layer.CachedTransform;
				Vector3 layerPos = trans.localPosition;

				// A scroll scale of 1 pins the layer to the world; 0 moves it with the camera.
				// Scale 0.5 with camera x 10 gives layer x 5.
				layerPos.x = (1.0f - layer.scrollScaleX) * camX;
				layerPos.y = (1.0f - layer.scrollScaleY) * camY;

				trans.localPosition = layerPos;
				
				//Negative layers should scale them to be further in the "back" (bigger) while
				//positive ones should scale them to be closer in the "front" (smaller)
				if(layer.scaleLayer) {
					Vector3 layerScale = trans.localScale;
					// Parent x scale follows the scroll scale and children get its inverse so they
					// keep their own width; a scroll scale of 0 would divide by zero.
					layerScale.x = layer.scrollScaleX;
					trans.localScale = layerScale;

					for(int j = 0; j < trans.childCount; j++) {
						Transform child = trans.GetChild(j);
						Vector3 childScale = child.localScale;
						childScale.x = 1.0f / layer.scrollScaleX;
						child.localScale = childScale;
					}
				}
			}
			
			i++;
		}
		
		lastCameraX = pos.x;
		lastCameraY = pos.y;
		currentTime = 0.0f;
		hasUpdated = true;
	}
}
