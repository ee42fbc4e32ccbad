/*
 * Holds the parts of a horizontal arena carousel. Start works out the side padding that would
 * centre one arena within the root canvas width, then calls UpdateIndex with 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArenaScrollRect : MonoBehaviour
{
	public RectTransform[] arenas;

	public ScrollRect scrollRect;

	public RectTransform paddingLeft;

	public RectTransform paddingRight;

	public HorizontalOrVerticalLayoutGroup group;

	private int _currentIndex = -1;

	private float padding;

	private void Start()
	{
		CalculateSpacing();
		UpdateIndex(0);
	}

	private void HandleOnEndDragEvt(GameObject target, PointerEventData data)
	{
	}

	private void HandleOnBeginDragEvt(GameObject target, PointerEventData data)
	{
	}

	private void Update()
	{
	}

	private void CalculateSpacing()
	{
		RectTransform rootRect = base.transform.root.GetComponent<RectTransform>();
		float x = rootRect.sizeDelta.x;
		Debug.Log(x);
		float arenaWidth = 0f;
		if (arenas.Length > 0)
		{
			arenaWidth = arenas[0].sizeDelta.x;
		}
		Debug.Log("Padding: " + padding);
		// Padding centres one arena: a root width of 1920 and an arena width of 800 give (1920 -
		// 800) / 2 = 560. With no arenas the width counts as 0 and padding is half the root width.
		padding = (x - arenaWidth) / 2f;
	}

	public void UpdateIndex(int newIndex, bool force = false)
	{
	}
}
