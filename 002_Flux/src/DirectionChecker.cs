using UnityEngine;

/// <summary>
/// Which way a character faces: 1 for right, -1 for left. The character controller turns it with
/// the horizontal input; ForceDirection turns it from outside (knockdowns, cutscenes, spawns).
/// </summary>
public class DirectionChecker : MonoBehaviour
{
	private int direction = 1;

	public int CurrentDirection
	{
		get { return direction; }
	}

	/// <summary>
	/// Faces the way the input points; no input leaves the facing as it was.
	/// </summary>
	public void UpdateDirection(float x)
	{
		if (x > 0f)
		{
			direction = 1;
		}
		else if (x < 0f)
		{
			direction = -1;
		}
	}

	public void ForceDirection(int dir)
	{
		direction = dir;
	}
}
