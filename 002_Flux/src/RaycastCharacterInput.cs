/*
 * Abstract input source exposing three axis values and jump button flags, which subclasses set
 * through protected setters.
 */
using UnityEngine;

public abstract class RaycastCharacterInput : MonoBehaviour 
{
	public virtual float x { get; protected set; }
	public virtual float y { get; protected set; }
	public virtual float z { get; protected set; }
	public virtual bool jumpButtonHeld { get; protected set; }
    public virtual bool jumpButtonDown { get; protected set; }

    /// <summary>
    /// Clears both jump flags but leaves the axes as they are. Subclasses may override this.
    /// </summary>
    public virtual void CancelJump()
    {
        jumpButtonDown = false;
        jumpButtonHeld = false;
    }

	/// <summary>
	/// Zeroes all three axes but leaves the jump flags as they are.
	/// </summary>
	public void ResetMovement()
	{
		z = y = x = 0;
	}
}
