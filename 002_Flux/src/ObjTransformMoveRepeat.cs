using UnityEngine;

public class ObjTransformMoveRepeat : MonoBehaviour {
	public float speed;
	public GameObject obj; //Leave blank to target this object
	public LeanTweenType easeType = LeanTweenType.linear;
	public float endPoint = -24.4f;
	public float spawnPoint = 134.4f;
	
	void Awake() {
		// Default target is this object.
		if(obj == null) {
			obj = gameObject;
		}
	}
	
	void Start () {
		if(obj == null) {
			Debug.Log("Missing Obj");
			return;
		}
		
		StartMovement();
	}
	
	void OnMoveComplete() {
		Vector3 pos = obj.transform.localPosition;

		// Jumps back to the spawn point and starts again, giving an endless loop.
		pos.x = spawnPoint;
		
		obj.transform.localPosition = pos;
		
		StartMovement();
	}
	
	void StartMovement()
	{
		// A non-positive speed falls back to a one second tween. Duration is distance over speed:
		// 158.8 units at speed 10 takes 15.88 s.
		LeanTween.moveLocalX (obj, endPoint, speed > 0.0f ? Mathf.Abs(endPoint - spawnPoint) / speed : 1.0f).setEase(easeType).setOnComplete(() => {
			OnMoveComplete();
		});
	}
}
