/*
 * Only holds inspector fields for an icon, name text and state manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class XboxOneProfilePanel : MonoBehaviour
{
	public RawImage icon;
	public Text displayNameText;
	public StateManager extrasParent;
	
	private float updateTime;
}
