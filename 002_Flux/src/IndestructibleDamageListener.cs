using UnityEngine;

/// <summary>
/// Listens to events that are fired as if by a DamageZone object but is added to an indestructible from an editor script or the game.
/// Not used as the base class otherwise for child objects, rather it's used as an interface between the MonoBehaviour calls and the scripted ones.
/// </summary>
public class IndestructibleDamageListener : MonoBehaviour
{
	/// <summary>
	/// Empty virtual hooks that subclasses override. Indestructible calls OnHit on each enabled
	/// listener.
	/// </summary>
	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	public virtual void OnHit(GameObject source, DamageData damageData)
	{
	}
}
