/*
 * Turns its own object on or off depending on whether the global environment detail setting lies
 * in a min-to-max range.
 */
using UnityEngine;
using System.Collections;

public class EnvironmentDetailObject : MonoBehaviour
{
	public GameOption minDetailSetting;
	public GameOption maxDetailSetting = GameOption.High;
	public bool applyOnStart = true;

	void Awake()
	{
		// The hidden companion holds this component from an object that stays active when this one
		// is switched off.
		var controller = new GameObject(name + "_Env_Controller");
		controller.hideFlags = HideFlags.HideInHierarchy;
		var detailController = controller.AddComponent<EnvironmentDetailController>();
		detailController.detailObject = this;
	}
	
	IEnumerator Start()
	{
		yield return null;
		if (applyOnStart)
		{
			UpdateDetail();
		}
	}
	
	public void UpdateDetail()
	{
		var detailCfg = GlobalVariables.environmentDetail;
		// Active only when the detail setting lies within min..max inclusive.
		gameObject.SetActive(detailCfg >= minDetailSetting && detailCfg <= maxDetailSetting);
	}
}
