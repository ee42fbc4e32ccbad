/*
 * Pins each pickup to the holder at the same index every frame and resets its lifetime, until that
 * pickup raises OnPickedUp. The slot is then cleared and the pickup left free.
 */
using UnityEngine;

public class PickupHolder : MonoBehaviour
{
	public Transform[] holders;

	public Pickup[] pickups;

	private void Start()
	{
		for (int i = 0; i < pickups.Length; i++)
		{
			pickups[i].OnPickedUp += OnGrabbed;
		}
	}

	private void Update()
	{
		for (int i = 0; i < pickups.Length; i++)
		{
			if (pickups[i] != null)
			{
				pickups[i].ResetLifetime();
				// holders must be at least as long as pickups, since they share indices.
				pickups[i].transform.position = holders[i].position;
				pickups[i].transform.rotation = holders[i].rotation;
			}
		}
	}

	private void OnGrabbed(GameObject go)
	{
		for (int i = 0; i < pickups.Length; i++)
		{
			if (pickups[i] != null && pickups[i].gameObject == go)
			{
				pickups[i].OnPickedUp -= OnGrabbed;
				pickups[i] = null;
				break;
			}
		}
	}
}
