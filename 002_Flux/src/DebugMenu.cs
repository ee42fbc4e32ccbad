/*
 * A pause-menu panel of debug toggles. When it is shown, it rewrites every label from the shared
 * GlobalVariables flags and selects the first child of contentGroup. Each toggle handler flips one
 * flag and rewrites the label of the button passed in, and two more handlers add rage or turn
 * players into wulvers through other singletons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DebugMenu : PausePanel {

	public Transform contentGroup;

	public Text godTxt;
	public Text livesTxt;
	public Text rageTxt;
    public Text wolvesTxt;
    public Text damageTxt;

	public override void ShowPanel()
	{
		base.ShowPanel();

		godTxt.text = "God Mode: " + (GlobalVariables.godMode ? "On" : "Off");
		livesTxt.text = "Unlimited Lives: " + (GlobalVariables.unlimitedLives ? "On" : "Off");
		rageTxt.text = "Unlimited Rage: " + (GlobalVariables.unlimitedRage ? "On" : "Off");
        wolvesTxt.text = "Unlimited Wolves: " + (GlobalVariables.unlimitedWolfs ? "On" : "Off");
        damageTxt.text = "Uber Damage: " + (GlobalVariables.uberDamage ? "On" : "Off");

        // Picks the first child so keyboard or pad navigation has a starting point; GetChild(0)
        // throws if contentGroup has no children.
        EventSystem.current.SetSelectedGameObject(contentGroup.GetChild(0).gameObject);
	}

	public override void HidePanel()
	{
		base.HidePanel ();
	}

	/// <summary>
	/// Takes the clicked button's Text so its label follows the flag at once, using the same label
	/// format as ShowPanel.
	/// </summary>
	public void OnGodModeClick(Text btnTxt)
	{
		GlobalVariables.godMode = !GlobalVariables.godMode;
		btnTxt.text = "God Mode: " + (GlobalVariables.godMode ? "On" : "Off");
	}

	public void OnLivesClick(Text btnTxt)
	{
		GlobalVariables.unlimitedLives = !GlobalVariables.unlimitedLives;
		btnTxt.text = "Unlimited Lives: " + (GlobalVariables.unlimitedLives ? "On" : "Off");
	}

	public void OnRageClick(Text btnTxt)
	{
		GlobalVariables.unlimitedRage = !GlobalVariables.unlimitedRage;
		btnTxt.text = "Unlimited Rage: " + (GlobalVariables.unlimitedRage ? "On" : "Off");
	}

	public void OnWolvesClick(Text btnTxt)
	{
		GlobalVariables.unlimitedWolfs = !GlobalVariables.unlimitedWolfs;
		btnTxt.text = "Unlimited Wolves: " + (GlobalVariables.unlimitedWolfs ? "On" : "Off");
	}

    public void OnDamageClick(Text btnTxt)
    {
        GlobalVariables.uberDamage = !GlobalVariables.uberDamage;
        btnTxt.text = "Uber Damage: " + (GlobalVariables.uberDamage ? "On" : "Off");
    }

    public void OnFillRageClick()
    {
        GlobalUtils.AddPlayerRage(100f);
    }

	public void OnSpawnWulversClick()
	{
		// Does nothing when there is no LevelController instance.
		if (LevelController.Instance != null)
			LevelController.Instance.TransformPlayersToWulvers(true);
	}
}
