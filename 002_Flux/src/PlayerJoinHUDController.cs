/*
 * Switches between the single and double join prompts depending on whether InputManager reports
 * extra gamepads, checking in Awake and then every updateRate seconds.
 */
using UnityEngine;

public class PlayerJoinHUDController : MonoBehaviour
{
	private void Awake()
	{
		if (SingletonResource<InputManager>.Instance != null)
		{
			if (SingletonResource<InputManager>.Instance.HasExtraGamepadsConnected())
			{
				this.singleJoinObject.SetActive(false);
				this.doubleJoinObject.SetActive(true);
			}
			else
			{
				this.singleJoinObject.SetActive(true);
				this.doubleJoinObject.SetActive(false);
			}
		}
	}

	private void Update()
	{
		// Polling is throttled; with the default 0.1 s, the check runs about ten times a second.
		// Resetting to zero drops any leftover time.
		this.currentTime += TimeUtils.deltaTime;
		if (this.currentTime >= this.updateRate)
		{
			this.currentTime = 0f;
			if (SingletonResource<InputManager>.Instance != null)
			{
				if (SingletonResource<InputManager>.Instance.HasExtraGamepadsConnected())
				{
					this.singleJoinObject.SetActive(false);
					this.doubleJoinObject.SetActive(true);
				}
				else
				{
					this.singleJoinObject.SetActive(true);
					this.doubleJoinObject.SetActive(false);
				}
			}
		}
	}

	public GameObject singleJoinObject;

	public GameObject doubleJoinObject;

	public float updateRate = 0.1f;

	private float currentTime;
}
