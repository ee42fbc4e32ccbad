using UnityEngine;

/// <summary>
/// GlobalUtils helpers called as methods of the GameObject.
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>
	/// Puts the object and all its children on the layer.
	/// </summary>
	public static void SetLayer(this GameObject gameObject, int layer)
	{
		GlobalUtils.SetLayer(gameObject, layer);
	}
}
