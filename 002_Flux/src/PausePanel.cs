/*
 * Shows and hides a pause panel by toggling its game object; subclasses can override all three
 * members.
 */
using UnityEngine;

public class PausePanel : MonoBehaviour, IPausePanel
{
	public virtual bool CanHide()
	{
		return true;
	}

	public virtual void ShowPanel()
	{
		base.gameObject.SetActive(true);
	}

	public virtual void HidePanel()
	{
		base.gameObject.SetActive(false);
	}
}
