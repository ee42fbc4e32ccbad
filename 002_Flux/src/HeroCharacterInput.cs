/*
 * Turns one player's input into per-frame movement axes and jump flags for the character
 * controller. Update first clears x, y, z and both jump flags, then rebuilds them from the
 * InputSensor unless forced movement, the pause menu, a stun or the global move lock intervenes.
 * Walking sets an axis to ±0.5. A dash raises x to ±dashRate; it starts when Left or Right is
 * double-tapped within dashTimeThreshold, or when Dash is held with a direction. GetDashAction
 * shares the tap history with Update, while CancelDash, CancelJump and Stun let other code reset
 * or suspend that state.
 */
using UnityEngine;

public class HeroCharacterInput : RaycastCharacterInput
{
	public float dashTimeThreshold = 0.25f;
	public float dashRate = 1.0f;
	public float jumpPressDelay = 0;
	public bool allowZMovementWhenDashing = false;
	public bool forceJump = false;
	public bool forceMove = false;
	public Vector3 forceMoveDir = Vector3.zero;
	public bool isSliding = false;
	public bool canDash = true;
	public bool canJump = true;
	public int playerNum = 0;


	/// <summary>
	/// Direction and time of the latest single tap; a second tap of the same direction within
	/// dashTimeThreshold of this time starts a dash.
	/// </summary>
	private float lastInputActionTime = 0; 
	private InputManager.ActionType lastInputAction = InputManager.ActionType.LastAction;
	/// <summary>
	/// Current dash direction; LastAction means no dash.
	/// </summary>
	private InputManager.ActionType dashAction = InputManager.ActionType.LastAction;
	private float stunTime = 0;
	private float lastJumpTime = 0;
	/// <summary>
	/// Remaining wait, in unscaled seconds, before a held jump is reported when jumpPressDelay is
	/// positive.
	/// </summary>
	private float jumpPressCooldown = 0;
	/// <summary>
	/// True when the dash came from the Dash button, so releasing Dash ends it.
	/// </summary>
	private bool dashKeyUsed = false;
	private InputSensor inputSensor = null;


	// Use this for initialization
	private void Start () {
		Debug.Log("Loading saved input settings");
		SingletonResource<InputManager>.Instance.LoadMappings(false);
		inputSensor = SingletonResource<InputManager>.Instance.GetSensor(playerNum);
	}

	private void Update () {
		// Retried every frame while still null, in case Start found no sensor for playerNum.
		if(inputSensor == null) inputSensor = SingletonResource<InputManager>.Instance.GetSensor(playerNum);
		// Outputs are cleared first, so every early return below leaves no movement and no jump
		// this frame.
		jumpButtonHeld = false;
		jumpButtonDown = false;
		x = 0;
		y = 0;
		z = 0; 
		// Forced movement returns before stun, dash and jump handling, so forceJump is neither
		// applied nor cleared on these frames.
		if(forceMove) {
			x = forceMoveDir.x;
			y = forceMoveDir.y;
			z = forceMoveDir.z;
			return;
		} else if(GlobalVariables.pauseMenuActive) {
			return;
		}
		stunTime -= TimeUtils.GetDeltaTime(TimeScaleType.Player);
		if(stunTime <= 0 && GlobalVariables.canMove) {
			// With both Left and Right held, Left is read second and wins with x = -0.5. Releasing
			// a direction ends a dash in that direction.
			if(inputSensor.GetActionActive(InputManager.ActionType.Right)) {
				x = 0.5f;
			} else if(dashAction == InputManager.ActionType.Right) {
				dashAction = InputManager.ActionType.LastAction;
			}
			if(inputSensor.GetActionActive(InputManager.ActionType.Left)) {
				x = -0.5f;
			} else if(dashAction == InputManager.ActionType.Left) {
				dashAction = InputManager.ActionType.LastAction;
			}
			// With a threshold of 0.25, taps at 1.00 s and 1.20 s are 0.20 apart, so a Left dash
			// starts; zeroing the stored time makes a third tap begin a new pair instead of
			// dashing again. Any fresh direction press also zeroes lastJumpTime.
			if(inputSensor.GetActionThisFrame(InputManager.ActionType.Left)) {
				lastJumpTime = 0;
				if(lastInputAction == InputManager.ActionType.Left && Time.time - lastInputActionTime <= dashTimeThreshold) {
					lastInputActionTime = 0;
					dashAction = InputManager.ActionType.Left;
					dashKeyUsed = false;
					canDash = true;
				} else {
					lastInputAction = InputManager.ActionType.Left;
					lastInputActionTime = Time.time;
				}
			}
			if(inputSensor.GetActionThisFrame(InputManager.ActionType.Right)) {
				lastJumpTime = 0;
				if(lastInputAction == InputManager.ActionType.Right && Time.time - lastInputActionTime <= dashTimeThreshold) {
					lastInputActionTime = 0;
					dashAction = InputManager.ActionType.Right;
					dashKeyUsed = false;
					canDash = true;
				} else {
					lastInputAction = InputManager.ActionType.Right;
					lastInputActionTime = Time.time;
				}
			}
			if(inputSensor.GetActionActive(InputManager.ActionType.Left) && inputSensor.GetActionActive(InputManager.ActionType.Dash)) {
				dashAction = InputManager.ActionType.Left;
				dashKeyUsed = true;
			}
			if(inputSensor.GetActionActive(InputManager.ActionType.Right) && inputSensor.GetActionActive(InputManager.ActionType.Dash)) {
				dashAction = InputManager.ActionType.Right;
				dashKeyUsed = true;
			}
			if(dashKeyUsed && !inputSensor.GetActionActive(InputManager.ActionType.Dash)) {
				dashAction = InputManager.ActionType.LastAction;
			}
			// A cleared canDash returns on a fresh Dash press or a double tap; either flag being
			// off cancels the dash.
			if(!canDash && inputSensor.GetActionThisFrame(InputManager.ActionType.Dash)) canDash = true;
			if(!GlobalVariables.canDash || !canDash) dashAction = InputManager.ActionType.LastAction;
			// The dash only applies while its direction is still held: with dashRate 1.0 a held
			// Left gives x = -1.0 instead of -0.5.
			if((dashAction == InputManager.ActionType.Left && x < 0) || (dashAction == InputManager.ActionType.Right && x > 0)) {
				x = Mathf.Sign(x) * dashRate; 
			}
			if(!isSliding) {
				// Reading Up or Down always ends the dash; allowZMovementWhenDashing only decides
				// whether depth input is read while dashing. Sliding blocks depth input.
				if(allowZMovementWhenDashing || dashAction == InputManager.ActionType.LastAction) {
					if(inputSensor.GetActionActive(InputManager.ActionType.Up)) {
						z = 0.5f;
						dashAction = InputManager.ActionType.LastAction;
					}
					else if(inputSensor.GetActionActive(InputManager.ActionType.Down)) {
						z = -0.5f;
						dashAction = InputManager.ActionType.LastAction;
					}
				}
			}
			if(!GlobalVariables.canJump || !canJump) {
				jumpButtonDown = false;
			} else {
				// Without a delay, held follows the button and down is set only on the press frame
				// or by forceJump; lastJumpTime is real time since startup.
				if(jumpPressDelay <= 0) {
					if(inputSensor.GetActionActive(InputManager.ActionType.Jump) || forceJump) {
						if(GlobalVariables.canJump) {
							jumpButtonHeld = true;
							if(inputSensor.GetActionThisFrame(InputManager.ActionType.Jump) || forceJump) { 
								lastJumpTime = Time.realtimeSinceStartup;
								jumpButtonDown = true;
							} else {
								jumpButtonDown = false;
							}
						}
					} else {
						jumpButtonDown = false;
					}
				} else {
					// A new press arms the countdown, which drains only while Jump is held. The
					// frame it crosses zero reports down once, since wasPressedBefore was still
					// true; later frames report only held. With 0.1 s at 60 fps, down comes on
					// about the sixth held frame.
					if(inputSensor.GetActionThisFrame(InputManager.ActionType.Jump)) {
						jumpPressCooldown = jumpPressDelay;
					}
					jumpButtonHeld = false;
					jumpButtonDown = false;
					if(inputSensor.GetActionActive(InputManager.ActionType.Jump)) {
						bool wasPressedBefore = jumpPressCooldown > 0; 
						jumpPressCooldown -= Time.unscaledDeltaTime;
						if(jumpPressCooldown <= 0) {
							jumpButtonDown = wasPressedBefore;
							jumpButtonHeld = true;
						}
					}
				}
				// forceJump overrides both paths and is cleared below only on frames that reach
				// this block, so it survives a stun.
				if(forceJump) {
					jumpButtonHeld = true;
					jumpButtonDown = true;
				}
			}
			forceJump = false;
		}
	}

	/// <summary>
	/// Shares Update's tap history and also covers Up and Down, but ignores canDash and the global
	/// flags. Any other dash value returns LastAction.
	/// </summary>
	public InputManager.ActionType GetDashAction() {
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Left)) {
			if(lastInputAction == InputManager.ActionType.Left && Time.time - lastInputActionTime <= dashTimeThreshold) {
				lastInputActionTime = 0;
				dashAction = InputManager.ActionType.Left;
				dashKeyUsed = false; 
			} else {
				lastInputAction = InputManager.ActionType.Left;
				lastInputActionTime = Time.time;
			}
		}
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Right)) {
			if(lastInputAction == InputManager.ActionType.Right && Time.time - lastInputActionTime <= dashTimeThreshold) {
				lastInputActionTime = 0;
				dashAction = InputManager.ActionType.Right;
				dashKeyUsed = false;
			} else {
				lastInputAction = InputManager.ActionType.Right;
				lastInputActionTime = Time.time;
			}
		}
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Up)) {
			if(lastInputAction == InputManager.ActionType.Up && Time.time - lastInputActionTime <= dashTimeThreshold) {
				lastInputActionTime = 0;
				dashAction = InputManager.ActionType.Up;
				dashKeyUsed = false;
			} else {
				lastInputAction = InputManager.ActionType.Up;
				lastInputActionTime = Time.time;
			}
		}
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Down)) {
			if(lastInputAction == InputManager.ActionType.Down && Time.time - lastInputActionTime <= dashTimeThreshold) {
				lastInputActionTime = 0;
				dashAction = InputManager.ActionType.Down;
				dashKeyUsed = false;
			} else {
				lastInputAction = InputManager.ActionType.Down;
				lastInputActionTime = Time.time;
			}
		}
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Left) && inputSensor.GetActionActive(InputManager.ActionType.Dash)) {
			dashAction = InputManager.ActionType.Left;
			dashKeyUsed = true;
		}
		if(inputSensor.GetActionThisFrame(InputManager.ActionType.Right) && inputSensor.GetActionActive(InputManager.ActionType.Dash)) {
			dashAction = InputManager.ActionType.Right;
			dashKeyUsed = true;
		}
		if(dashAction == InputManager.ActionType.Left) {
			return InputManager.ActionType.Left;
		} else if(dashAction == InputManager.ActionType.Right) {
			return InputManager.ActionType.Right;
		} else if(dashAction == InputManager.ActionType.Up) { 
			return InputManager.ActionType.Up; 
		} else if(dashAction == InputManager.ActionType.Down) {
			return InputManager.ActionType.Down;
		} else {
			return InputManager.ActionType.LastAction;
		}
	}

	/// <summary>
	/// Zeroing the tap time stops the next tap pairing with one made before the cancel.
	/// </summary>
	public void CancelDash() { 
		dashAction = InputManager.ActionType.LastAction;
		dashKeyUsed = false;
		lastInputActionTime = 0;
	}

	/// <summary>
	/// A Jump still held afterwards reports held but no new down until pressed again.
	/// </summary>
	public override void CancelJump () {
		jumpButtonDown = false;
		jumpButtonHeld = false;
		forceJump = false;
		jumpPressCooldown = 0; 
	}

	/// <summary>
	/// Up or Down values set by GetDashAction do not count.
	/// </summary>
	public bool IsDashing {
		get { return dashAction == InputManager.ActionType.Left || dashAction == InputManager.ActionType.Right; }
	}

	public bool IsStunned {
		get { return stunTime > 0; }
	}

	/// <summary>
	/// Replaces rather than adds to any remaining stun.
	/// </summary>
	public void Stun(float time) {
		stunTime = time;
	}

	public InputSensor Sensor { 
		get { return inputSensor; }
	}

	public float LastJumpTime {
		get { return lastJumpTime; }
	}
}
