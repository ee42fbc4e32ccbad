/*
 * Mirrors the sibling Toggle's state onto another behaviour, enabling target while the toggle is
 * on and disabling it while off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleComponent : MonoBehaviour
{
	public MonoBehaviour target;
	
	private Toggle tog;
	
	// Use this for initialization
	void Awake ()
	{
		tog = GetComponent<Toggle>();
		tog.onValueChanged.AddListener(OnValueChanged);
	}
	
	void OnDestroy ()
	{
	}
	
	void OnValueChanged (bool val)
	{
		if (target != null)
		{
			target.enabled = val;
		}
	}
}
