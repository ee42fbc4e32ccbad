/*
 * Plain data record for one on-screen prompt: its object, the transform it follows with offsets,
 * its identifiers, and its lifetime timing.
 */
using UnityEngine;

public class Prompt
{
	public GameObject obj;

	public Transform followObj;

	public Vector3 followLocalOffset = Vector3.zero;

	public Vector3 followWorldOffset = Vector3.zero;

	public string id = string.Empty;

	public string phraseId = string.Empty;

	public bool timedDestroy;

	public bool isPooled;

	public float lifetime;

	public float currentTime;
}
