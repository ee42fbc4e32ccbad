/*
 * Each time it is enabled, points a sibling ActionImage at the button that the current
 * power-attack binding pairs with attack.
 */
using UnityEngine;

public class PowerBindingPromptSwitcher : MonoBehaviour
{
	private void Awake()
	{
		this.ap = base.GetComponent<ActionImage>();
	}

	private void OnEnable()
	{
		if (this.ap != null)
		{
			// Reads sensor 0 unless forceSensorNum is set; any other binding leaves the action
			// unchanged.
			InputSensor.PowerAttackBinding currentPowerAttackBinding = SingletonResource<InputManager>.Instance.GetSensor((!this.ap.forceSensorNum) ? 0 : this.ap.forcedSensor).CurrentPowerAttackBinding;
			if (currentPowerAttackBinding == InputSensor.PowerAttackBinding.AttackAndJump)
			{
				this.ap.action = InputManager.ActionType.Jump;
			}
			else if (currentPowerAttackBinding == InputSensor.PowerAttackBinding.AttackAndHeavy)
			{
				this.ap.action = InputManager.ActionType.Attack2;
			}
		}
	}

	private ActionImage ap;
}
