/*
 * Serializable settings object holding an effect's trigger time, delay, prefab choices, offsets,
 * scale, tint, pooling and auto-destroy options. It contains no logic of its own, so any behaviour
 * comes from the code that reads these fields.
 */
using System;
using UnityEngine;

[Serializable]
public class ActionEffectData {
	public enum TriggerTime {
		Start,
		End
	}
	
	public TriggerTime trigger;
	public float delay;
	public GameObject[] prefabChoices;
	public Vector3 offsetPosition = Vector3.zero;
	public Vector3 globalOffsetPosition = Vector3.zero;
	public Vector3 offsetRotation = Vector3.zero;
	public Vector3 effectScale = Vector3.one;
	public bool useScale;
	public bool inheritRotation = true;
	public bool attachToParent;
	public bool addAutoDestroy;
	public float autoDestroyDelay;
	public bool tintSprites;
	public bool isGore;
	public GameOption minDetailLevel;
	public bool transformToForeground;
	public bool isPooled;
	public string poolName = "Effects";
	public Color tintColor = Color.white;
}
