/*
 * When triggered, picks one entry at random, weighted by priority, and sets only that entry's
 * object active or inactive.
 */
using System;
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Set Random Active")]
public class SetRandomObjectsActive : TriggerHandler {
	[Serializable]
	public class ObjectData {
		public GameObject gameObject;
		public float priority = 1.0f;
	}

	public ObjectData[] objects;
	public bool activate = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		float sum = 0.0f;

		for (int i = 0; i < objects.Length; i++) {
			sum += objects[i].priority;
		}

		float endNumber = UnityEngine.Random.Range(0, sum);
		float currentNumber = 0.0f;

		for (int i = 0; i < objects.Length; i++) {
			// Priorities 1 and 3 give a sum of 4; a roll of 2.5 is above the first bound 1 and
			// stops at the second, 1 + 3 = 4.
			if(endNumber <= currentNumber + objects[i].priority) {
				objects[i].gameObject.SetActive(activate);
				break;
			}

			currentNumber += objects[i].priority;
		}
	}
}
