/*
 * Drives a hero by injecting fake inputs into its InputSensor. Each frame Update counts down a
 * shared timer and runs the branch for the current MonkeyState. That branch either keeps feeding
 * inputs or calls EndState and then StartState to switch states. StartState clears the previous
 * inputs, injects the new state's starting actions, sets the timer and records the state; EndState
 * has no effect for any state. Idle picks the next state at random, and the other states return to
 * Idle when their timer runs out or the HeroBrain leaves its usual control state.
 */
using UnityEngine;

public class TestMonkey : MonoBehaviour
{
	/// <summary>
	/// Each Min/Max pair bounds the Random.Range duration that StartState gives the matching state;
	/// Rolling and Jumping use fixed timers instead.
	/// </summary>
	public float idleDurationMin;
	public float idleDurationMax = 5f;

	public float moveDurationMin;
	public float moveDurationMax = 5f;

	public float attackDurationMin;
	public float attackDurationMax = 5f;

	public float blockDurationMin;
	public float blockDurationMax = 5f;

	[HideInInspector]
	public InputSensor sensor;

	public enum MonkeyState
	{
		Idle,
		Moving,
		Rolling,
		Attacking,
		Jumping,
		JumpAttacking,
		Blocking,
	}

	/// <summary>
	/// Written only at the end of StartState.
	/// </summary>
	MonkeyState currentState;

	/// <summary>
	/// Countdown shared by all states. Rolling, a started jump and JumpAttacking reset it to 1
	/// every frame, so only their own exit checks end them.
	/// </summary>
	float duration;
	/// <summary>
	/// Time Rolling waits between its two Block taps; StartState sets it to 0.1.
	/// </summary>
	float blockRollCooldown;
	/// <summary>
	/// Set after the first falling frame of a jump has rolled its random follow-up, so that roll
	/// happens once per jump.
	/// </summary>
	bool hasReachedApex;
	bool jumpStarted;

	// Use this for initialization
	void Start ()
	{
		currentState = MonkeyState.Idle;
		// StartState can't run here because it uses the sensor, which Update only finds later;
		// with idleDurationMin at 0 the first frame that has a sensor already picks a new state.
		duration = idleDurationMin;
	}

	void Update ()
	{
		if(sensor == null)
		{
			HeroCharacterInput heroInput = GetComponent<HeroCharacterInput>();
			if(heroInput != null)
			{
				sensor = heroInput.Sensor;
				// The sensor is looked up only once; its updateActive flag is turned off before
				// any input is injected into it.
				sensor.updateActive = false;
			}
		}
		if(sensor != null)
		{
			float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.Player);
			// The timer is reduced before the switch, so every branch sees this frame's remaining
			// time.
			duration -= deltaTime;
			switch(currentState)
			{
				case MonkeyState.Idle:
				{
					sensor.ClearInputs();

					if(duration <= 0f)
					{
						MonkeyState newState = MonkeyState.Idle;
						// Each of the five outcomes covers about a fifth of the range; for example
						// 0.35 fails the 0.2 test and passes the 0.4 test, giving Rolling.
						float randomValue = Random.value;
						if(randomValue <= 0.2f)
						{
							newState = MonkeyState.Moving;
						}
						else if(randomValue <= 0.4f)
						{
							newState = MonkeyState.Rolling;
						}
						else if(randomValue <= 0.6f)
						{
							newState = MonkeyState.Attacking;
						}
						else if(randomValue <= 0.8f)
						{
							newState = MonkeyState.Jumping;
						}
						else
						{
							newState = MonkeyState.Blocking;
						}

						if(newState != currentState)
						{
							EndState(currentState);
							StartState(newState);
						}
					}
				}
				break;
				case MonkeyState.Moving:
				{
					HeroBrain brain = GetComponent<HeroBrain>();
					// A grappling brain also counts as an interruption, but it leads straight into
					// Attacking instead of Idle.
					if(duration <= 0f || brain.CurrentState != HeroBrain.ControlState.Normal)
					{
						EndState(currentState);

						// Grap move, attack
						if(brain.CurrentState == HeroBrain.ControlState.Grappling)
						{
							StartState(MonkeyState.Attacking);
						}
						else
						{
							StartState(MonkeyState.Idle);
						}
					}
				}
				break;
				case MonkeyState.Rolling:
				{
					// Rolling taps Block twice. On the first frame Block is still held from
					// StartState, so it is released. Once the 0.1 cooldown runs out, Block is
					// pressed again, and on the next frame it is released and the state returns to
					// Idle.
					blockRollCooldown -= deltaTime;
					duration = 1f;

					if(blockRollCooldown > 0f && sensor.GetInjectedInputAction(InputManager.ActionType.Block))
					{
						sensor.InjectInputAction(InputManager.ActionType.Block, false);
					}
					else if(blockRollCooldown <= 0f && !sensor.GetInjectedInputAction(InputManager.ActionType.Block))
					{
						sensor.InjectInputAction(InputManager.ActionType.Block, true);
					}
					else if(blockRollCooldown <= 0f && sensor.GetInjectedInputAction(InputManager.ActionType.Block))
					{
						sensor.InjectInputAction(InputManager.ActionType.Block, false);
						EndState(currentState);
						StartState(MonkeyState.Idle);
					}
				}
				break;
				case MonkeyState.Attacking:
				{
					HeroBrain brain = GetComponent<HeroBrain>();
					// While the attack runs, Attack1 flips every frame, so it reads as pressed on
					// every other frame.
					if(duration <= 0f || brain.CurrentState != HeroBrain.ControlState.Normal)
					{
						EndState(currentState);
						StartState(MonkeyState.Idle);
					}
					else
					{
						// Toggle attack to try to double tap
						if(sensor.GetInjectedInputAction(InputManager.ActionType.Attack1))
						{
							sensor.InjectInputAction(InputManager.ActionType.Attack1, false);
						}
						else
						{
							sensor.InjectInputAction(InputManager.ActionType.Attack1, true);
						}
					}
				}
				break;
				case MonkeyState.Jumping:
				{
					HeroBrain brain = GetComponent<HeroBrain>();
					// A jump counts as started once the controller reports any of the four
					// airborne states after Jump was injected.
					if(jumpStarted)
					{
						// Force duration to stay alive in air
						duration = 1f;

						// Stop queuing jumps
						sensor.InjectInputAction(InputManager.ActionType.Jump, false);

						bool shouldEnd = false;
						if(brain.CurrentState == HeroBrain.ControlState.Normal)
						{
							if(brain.characterController.State == CharacterState.AIRBORNE ||
								brain.characterController.State == CharacterState.FALLING ||
								brain.characterController.State == CharacterState.JUMPING ||
								brain.characterController.State == CharacterState.DOUBLE_JUMPING)
							{
								// On the first falling frame of a jump, the roll gives three
								// outcomes. Below 0.33 it presses Jump again. Below 0.66 it
								// presses Attack1 and hands over to JumpAttacking, for example
								// with 0.5. Otherwise it does nothing.
								if(brain.characterController.State == CharacterState.FALLING && !hasReachedApex)
								{
									float percentChance = Random.value;
									if(percentChance < 0.33f)
									{
										// Try another jump, fall, etc
										sensor.InjectInputAction(InputManager.ActionType.Jump, true);
									}
									else if(percentChance < 0.66f)
									{
										// Jump attack!
										sensor.InjectInputAction(InputManager.ActionType.Attack1, true);
										EndState(currentState);
										StartState(MonkeyState.JumpAttacking);
										// Returning skips the apex flag; StartState for Jumping
										// resets both jump flags anyway.
										return;
									}
									else
									{
										// Do nothing, just jumped an fell
									}

									hasReachedApex = true;
								}
							}
							// Landed
							else
							{
								shouldEnd = true;
							}
						}
						else
						{
							shouldEnd = true;
						}

						if(shouldEnd)
						{
							EndState(currentState);
							StartState(MonkeyState.Idle);
						}
					}
					else
					{
						if(!jumpStarted)
						{
							if(brain.characterController.State == CharacterState.AIRBORNE ||
								brain.characterController.State == CharacterState.FALLING ||
								brain.characterController.State == CharacterState.JUMPING ||
								brain.characterController.State == CharacterState.DOUBLE_JUMPING)
							{
								jumpStarted = true;
								// This break leaves the switch, so on the frame the jump starts no
								// further input is toggled.
								break;
							}
						}

						// Until the controller reports being airborne, Jump is toggled every frame
						// unless the brain leaves its usual state.
						if(brain.CurrentState != HeroBrain.ControlState.Normal)
						{
							EndState(currentState);
							StartState(MonkeyState.Idle);
						}
						else
						{
							// Toggle jump to try to double tap
							if(sensor.GetInjectedInputAction(InputManager.ActionType.Jump))
							{
								sensor.InjectInputAction(InputManager.ActionType.Jump, false);
							}
							else
							{
								sensor.InjectInputAction(InputManager.ActionType.Jump, true);
							}
						}
					}
				}
				break;
				case MonkeyState.JumpAttacking:
				{
					// Force duration to stay alive in air
					duration = 1f;

					HeroBrain brain = GetComponent<HeroBrain>();
					if(brain.CurrentState != HeroBrain.ControlState.Normal ||
						(brain.characterController.State != CharacterState.AIRBORNE &&
						brain.characterController.State != CharacterState.FALLING &&
						brain.characterController.State != CharacterState.JUMPING &&
						brain.characterController.State != CharacterState.DOUBLE_JUMPING))
					{
						// Interrupted == we landed, end state
						EndState(currentState);
						StartState(MonkeyState.Idle);
					}
				}
				break;
				case MonkeyState.Blocking:
				{
					HeroBrain brain = GetComponent<HeroBrain>();
					// The brain's own Blocking state is allowed so that the injected block doesn't
					// end the state.
					if(duration <= 0f || (brain.CurrentState != HeroBrain.ControlState.Normal && brain.CurrentState != HeroBrain.ControlState.Blocking))
					{
						EndState(currentState);
						StartState(MonkeyState.Idle);
					}
				}
				break;
			}
		}
	}

	void StartState(MonkeyState state)
	{
		switch(state)
		{
			case MonkeyState.Idle:
			{
				sensor.ClearInputs();

				duration = Random.Range(idleDurationMin, idleDurationMax);
				break;
			}
			case MonkeyState.Moving:
			{
				sensor.ClearInputs();

				duration = Random.Range(moveDurationMin, moveDurationMax);

				// Each direction gets a quarter of the range, e.g. 0.6 gives Up, and an
				// independent coin flip adds Dash.
				float randomValue = Random.value;
				if(randomValue <= 0.25f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Left, true);
				}
				else if(randomValue <= 0.5f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Right, true);
				}
				else if(randomValue <= 0.75f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Up, true);
				}
				else
				{
					sensor.InjectInputAction(InputManager.ActionType.Down, true);
				}

				if(Random.value < 0.5f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Dash, true);
				}
				break;
			}
			case MonkeyState.Rolling:
			{
				sensor.ClearInputs();
				sensor.InjectInputAction(InputManager.ActionType.Block, true);
				blockRollCooldown = 0.1f;
				duration = 1f;
				break;
			}
			case MonkeyState.Attacking:
			{
				sensor.ClearInputs();
				sensor.InjectInputAction(InputManager.ActionType.Attack1, true);
				duration = Random.Range(attackDurationMin, attackDurationMax);

				HeroBrain brain = GetComponent<HeroBrain>();

				float closestEnemyDelta = float.MaxValue;
				Transform closestEnemy = null;
				// Only horizontal distance counts, and <= lets a later enemy win a tie. For
				// example, with this hero at x 0 and enemies at -3 and 2, the enemy at 2 is picked
				// and the hero faces +1. With no enemies the facing is left unchanged.
				for(int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
				{
					Transform enemyTransform = AIBlackboard.Instance.Enemies[i].transform;

					float deltaX = Mathf.Abs(enemyTransform.position.x - transform.position.x);

					if(deltaX <= closestEnemyDelta)
					{
						closestEnemy = enemyTransform;
						closestEnemyDelta = deltaX;
					}
				}

				if(closestEnemy != null)
				{
					brain.characterController.directionChecker.ForceDirection(closestEnemy.position.x >= transform.position.x ? 1 : -1);
				}

				break;
			}
			case MonkeyState.Jumping:
			{
				sensor.ClearInputs();

				hasReachedApex = false;
				jumpStarted = false;
				// This timer is never checked while jumping; the jump ends through the controller
				// and brain states.
				duration = 0.1f;

				sensor.InjectInputAction(InputManager.ActionType.Jump, true);

				// Variance
				float randomValue = Random.value;
				// Left and right each take about a third of the range; the rest jumps straight up.
				if(randomValue <= 0.33f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Left, true);
				}
				else if(randomValue <= 0.66f)
				{
					sensor.InjectInputAction(InputManager.ActionType.Right, true);
				}

				break;
			}
			case MonkeyState.JumpAttacking:
			{
				break;
			}
			case MonkeyState.Blocking:
			{
				sensor.ClearInputs();

				duration = Random.Range(blockDurationMin, blockDurationMax);

				{
					// Uses the same nearest-by-x search as Attacking, so the block faces the
					// closest enemy.
					float closestEnemyDelta = float.MaxValue;
					Transform closestEnemy = null;
					for(int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
					{
						Transform enemyTransform = AIBlackboard.Instance.Enemies[i].transform;

						float deltaX = Mathf.Abs(enemyTransform.position.x - transform.position.x);

						if(deltaX <= closestEnemyDelta)
						{
							closestEnemy = enemyTransform;
							closestEnemyDelta = deltaX;
						}
					}

					if(closestEnemy != null)
					{
						HeroBrain brain = GetComponent<HeroBrain>();
						brain.characterController.directionChecker.ForceDirection(closestEnemy.position.x >= transform.position.x ? 1 : -1);
					}
				}

				sensor.InjectInputAction(InputManager.ActionType.Block, true);
				break;
			}
		}

		// The state is recorded only after its inputs and timer are set up.
		currentState = state;

		Debug.Log("TestMonkey - Starting state: " + state + " duration: " + duration);
	}

	void EndState(MonkeyState state)
	{
		// Every case only breaks and Rolling has no case, so calling this has no effect at
		// present.
		switch(state)
		{
			case MonkeyState.Idle:
			{
				break;
			}
			case MonkeyState.Moving:
			{
				break;
			}
			case MonkeyState.Attacking:
			{
				break;
			}
			case MonkeyState.Jumping:
			{
				break;
			}
			case MonkeyState.JumpAttacking:
			{
				break;
			}
			case MonkeyState.Blocking:
			{
				break;
			}
		}
	}
}
