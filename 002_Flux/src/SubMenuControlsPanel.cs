/*
 * Shows a controller layout inside the pause menu for the sensor that paused the game. ShowPanel
 * hides the layout panels, then turns on the PS4 panel for the current preset if that sensor is a
 * PS4 gamepad, and the Xbox panel otherwise. Closing goes through the pause menu's ClosePanel.
 */
using UnityEngine;

using UnityEngine.EventSystems;

public class SubMenuControlsPanel : MainMenuSubMenu, IPausePanel
{
	public GameObject defaultControllerPanel;
	public GameObject[] xboxControllerPanels;
	public GameObject[] ps4ControllerPanels;
	public GameObject[] switchControllerPanels;

	public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
	}

	public void ShowPanel()
    {
		gameObject.SetActive(true);

        SetInitialValues();

		// Uses the paused sensor when a PauseMenu exists and falls back to sensor 0 otherwise.
		int sensorIndex = 0;
		if (SceneManagerAssetBundle<PauseMenu>.Exists)
		{
			sensorIndex = SceneManagerAssetBundle<PauseMenu>.Instance.PausedSensor;
		}

		int controllerPanelsCount = SingletonResource<InputManager>.Instance.GetSensor(sensorIndex).PresetBindingCount;
		int inputPresetIndex = SingletonResource<InputManager>.Instance.GetSensor(sensorIndex).CurrentPresetBinding;

		Debug.Log("Current input preset: " + inputPresetIndex);
		// Each panel array must hold at least PresetBindingCount entries, or these loops throw
		// before any panel is shown.
		for (int i = 0; i < controllerPanelsCount; ++i) {
			xboxControllerPanels[i].SetActive(false);
		}

		for (int i = 0; i < controllerPanelsCount; ++i) {
			ps4ControllerPanels[i].SetActive(false);
		}

		for (int i = 0; i < controllerPanelsCount; ++i) {
			switchControllerPanels[i].SetActive(false);
		}

		if (SingletonResource<InputManager>.Instance.SensorCount > sensorIndex &&
			SingletonResource<InputManager>.Instance.GetSensor(sensorIndex).GamepadNum >= 0 &&
			SingletonResource<InputManager>.Instance.GetSensor(sensorIndex).GamepadType == InputManager.GamepadType.PS4) {
			// A negative preset index falls back to panel 0.
			ps4ControllerPanels[inputPresetIndex >= 0 ? inputPresetIndex : 0].SetActive(true);
		} else {
			xboxControllerPanels[inputPresetIndex >= 0 ? inputPresetIndex : 0].SetActive(true);
		}

		if(initialSelection) {
			EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
		}
	}

	public void HidePanel() {
		gameObject.SetActive(false);
	}

	public bool CanHide()
	{
		return true;
	}

	protected override void Update()
    {
        base.Update();
	}

    private void SetInitialValues()
    {
    }

	public void OnCloseBtnPressed()
	{
		SceneManagerAssetBundle<PauseMenu>.Instance.ClosePanel();
	}

	public override void ShowTransition()
    {
        base.ShowTransition();
    }

    public override void OnShowTransitionComplete()
    {
        base.OnShowTransitionComplete();
    }
}
