/*
 * Registers its GameObject as an ally on the AIBlackboard while it exists and removes it on
 * destroy.
 */
using UnityEngine;

public class TargetAllyObject : MonoBehaviour {
	public Destructible destructible;

	void Awake() {
		AIBlackboard.Instance.AddAlly(gameObject);
	}

	void Start () {
	}

	void OnDestroy() {
		AIBlackboard.Instance.RemoveAlly(gameObject);
	}
}
