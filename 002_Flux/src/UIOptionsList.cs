/*
 * Keeps one selected item in an array of options, starting at startIndex, and tells each item
 * whether it is selected after every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptionsList : MonoBehaviour {

	public int startIndex;
	public UIOptionsListItem[] items;

	int currIndex;
	public int CurrentIndex { get { return currIndex; } }
	public UIOptionsListItem CurrentItem { get { return items[CurrentIndex]; } }

	public virtual void Start() {
		currIndex = startIndex;
		UpdateSelectedItem();
	}

	public bool MoveUp() {
		int prevIndex = CurrentIndex;
		// Moves clamp at the ends instead of wrapping. The return value says whether the index
		// actually changed.
		currIndex = Mathf.Max(currIndex-1, 0);
		UpdateSelectedItem();
		return CurrentIndex != prevIndex;
	}

	public bool MoveDown() {
		int prevIndex = CurrentIndex;
		currIndex = Mathf.Min(currIndex + 1, items.Length-1);
		UpdateSelectedItem();
		return CurrentIndex != prevIndex;
	}

	public virtual void UpdateSelectedItem() {
		for (int i = 0; i < items.Length; i++) {
			items[i].SetSelected(i == CurrentIndex);
		}
	}

	/// <summary>
	/// An item that is not in the array leaves the index unchanged.
	/// </summary>
	public void SetSelected(UIOptionsListItem item) {
		for (int i = 0; i < items.Length; i++) {
			if (items[i] == item) {
				currIndex = i;
				break;
			}
		}
		UpdateSelectedItem();
	}
}
