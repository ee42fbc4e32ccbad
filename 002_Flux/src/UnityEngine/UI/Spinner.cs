/*
 * A Selectable that steps through string labels shown in mainLabel, with previous and next arrow
 * buttons dimmed at the ends. While the spinner or one of its arrows holds selection, Update reads
 * Previous/Next, and optionally Left/Right, actions from InputManager. Arrow clicks step the
 * index, and pointer clicks or submit on the label cycle forward with wrap. Successful steps raise
 * onClick and steps past an end raise onError. Arrows are hidden while nothing in the group is
 * selected, and selectedUpdateLockedFrames holds off that show/hide check for two frames after
 * arrow clicks and deselection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Spinner", 30)]
	public class Spinner : Selectable, IPointerClickHandler, ISubmitHandler
	{
		/// <summary>
		/// FormerlySerializedAs loads values saved under the old field name.
		/// </summary>
		[FormerlySerializedAs("onClick")]
		[SerializeField]
		private Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();
		
		[FormerlySerializedAs("onError")]
		[SerializeField]
		private Button.ButtonClickedEvent m_OnError = new Button.ButtonClickedEvent();
		
		/// <summary>
		/// Awake adds OnPrevious to each one's onClick, and selecting one counts as selecting the
		/// spinner in IsSelected.
		/// </summary>
		public Button[] previousButtons;
		
		public Button[] nextButtons;
		
		/// <summary>
		/// Flashed on each successful backward step; nextButtonFlashes likewise for forward steps.
		/// </summary>
		public ButtonFlash[] previousButtonFlashes;
		
		public ButtonFlash[] nextButtonFlashes;
		
		public Text mainLabel;
		
		/// <summary>
		/// When set, a pointer click advances only if the raycast hits this panel; when null, any
		/// click missing the arrows does.
		/// </summary>
		public GameObject mainLabelPanel;
		
		public bool selectOptionsWithLeftAndRight;
		
		/// <summary>
		/// Loaded by Awake when non-empty.
		/// </summary>
		public string[] defaultItems;
		
		/// <summary>
		/// Kept within 0..Count-1 by the setters, and 0 when the list is empty.
		/// </summary>
		private int currentIndex;
		
		private List<string> labels = new List<string>();
        
		/// <summary>
		/// UnityEvent that is triggered then the user clicks.
		/// </summary>
		public Button.ButtonClickedEvent onClick {
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
		
		/// <summary>
		/// UnityEvent that is triggered when the user tries to step past the first or last item.
		/// </summary>
		public Button.ButtonClickedEvent onError {
			get { return m_OnError; }
			set { m_OnError = value; }
		}
		
		/// <summary>
		/// Resets to the first item; with no items mainLabel keeps its old text. Arrow alphas
		/// refresh only when enabled, active and selected, so hidden arrows stay hidden.
		/// </summary>
		public void SetItems(string[] items) {
			labels.Clear();
			labels.AddRange(items);
			currentIndex = 0;
			if(labels.Count > 0) {
				mainLabel.text = labels[0];
			}
			if(this.enabled && this.gameObject.activeSelf && this.IsSelected) {
				this.UpdateButtons();
			}
		}
		
		/// <summary>
		/// AddRange copies the items, so later changes to the passed list don't reach the spinner.
		/// </summary>
		public void SetItems(List<string> items) {
			labels.Clear();
			labels.AddRange(items);
			currentIndex = 0;
			if(labels.Count > 0) {
				mainLabel.text = labels[0];
			}
			if(this.enabled && this.gameObject.activeSelf && this.IsSelected) {
				this.UpdateButtons();
			}
		}
		
		public int CurrentIndex {
			get {
				return currentIndex;
			}
			// With 3 labels, 5 becomes 2 and -1 becomes 0; with none, any value ends as 0 and the
			// label is untouched.
			set {
				currentIndex = value;
				if(currentIndex >= labels.Count) {
					currentIndex = labels.Count - 1;
				}
				if(currentIndex < 0) {
					currentIndex = 0;
				}
				if(currentIndex < labels.Count && labels.Count > 0) {
					mainLabel.text = labels[currentIndex];
				}
				if(this.enabled && this.gameObject.activeSelf && this.IsSelected) {
					this.UpdateButtons();
				}
			}
		}
		
		public string CurrentValue {
			get {
				// Empty string when there are no labels.
				return currentIndex >= 0 && currentIndex <= labels.Count - 1 ? labels[currentIndex] : string.Empty;
			}
		}
		
		/// <summary>
		/// Picks the first equal label; with no match nothing changes.
		/// </summary>
		public void SetCurrent(string text) {
			for(int i = 0; i < labels.Count; i++) {
				if(labels[i] == text) {
					CurrentIndex = i;
					break;
				}
			}
		}
		
		/// <summary>
		/// The live list: edits through it skip index clamping and the label update.
		/// </summary>
		public List<string> Items {
			get {
				return labels;
			}
		}
		
		/// <summary>
		/// True when the selected object is the spinner or any of its arrow buttons; false with no
		/// current event system.
		/// </summary>
		public bool IsSelected {
			get {
				if(EventSystem.current != null) {
					GameObject selected = EventSystem.current.currentSelectedGameObject;
					if(selected == this.gameObject) {
						return true;
					}
					
					for(int i = 0; i < previousButtons.Length; i++) {
						if(selected == previousButtons[i].gameObject) {
							return true;
						}
					}
					
					for(int i = 0; i < nextButtons.Length; i++) {
						if(selected == nextButtons[i].gameObject) {
							return true;
						}
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// Locks the show/hide check for two frames, then DelayedNext steps one frame later.
		/// </summary>
		public void OnNextButtonClicked() {
			selectedUpdateLockedFrames = 2;
			StartCoroutine(DelayedNext());
		}
		
		private IEnumerator DelayedNext() {
			if(EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(this.gameObject);
			}
			
			// Clearing to null first makes the next call a real selection change, since selecting
			// the already-selected object does nothing; OnNext then passes its IsSelected check.
			yield return null;
			
			if(EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(this.gameObject);
			}
			
			OnNext();
		}
		
		/// <summary>
		/// Same as OnNextButtonClicked, stepping backward.
		/// </summary>
		public void OnPreviousButtonClicked() {
			selectedUpdateLockedFrames = 2;
			StartCoroutine(DelayedPrevious());
		}
		
		private IEnumerator DelayedPrevious() {
			if(EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(this.gameObject);
			}
			
			yield return null;
			
			if(EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(this.gameObject);
			}
			
			OnPrevious();
		}
		
		protected override void Awake() {
			base.Awake();
			
			if(defaultItems != null && defaultItems.Length > 0) {
				SetItems(defaultItems);
			}
			
			// Arrow clicks call OnPrevious and OnNext directly, which act only if IsSelected holds
			// at that moment.
			for(int i = 0; i < previousButtons.Length; i++) {
				previousButtons[i].onClick.AddListener(OnPrevious);
			}
			
			for(int i = 0; i < nextButtons.Length; i++) {
				nextButtons[i].onClick.AddListener(OnNext);
			}
		}
		
		protected override void OnEnable() {
			base.OnEnable();
			
			// With wasSelected cleared and arrows hidden, the next unlocked Update shows them if
			// the group is selected.
			wasSelected = false;
			for(int i = 0; i < previousButtons.Length; i++) {
				Graphic graphic = previousButtons[i].GetComponent<Graphic>();
				if(graphic != null) {
					graphic.SetAlpha(0.0f);
				}
			}

			for(int i = 0; i < nextButtons.Length; i++) {
				Graphic graphic = nextButtons[i].GetComponent<Graphic>();
				if(graphic != null) {
					graphic.SetAlpha(0.0f);
				}
			}
		}
		
		/// <summary>
		/// Selection state seen at the last unlocked change check.
		/// </summary>
		private bool wasSelected;
		/// <summary>
		/// Counted down once per Update; set to 2 this frame, a change is acted on at the second
		/// Update after.
		/// </summary>
		private int selectedUpdateLockedFrames;

		private void Update() {
			if(selectedUpdateLockedFrames > 0) {
				selectedUpdateLockedFrames--;
			}
			
			bool isSelected = IsSelected;
			if(wasSelected != isSelected && selectedUpdateLockedFrames <= 0) {
				if(!isSelected) {
					for(int i = 0; i < previousButtons.Length; i++) {
						Graphic graphic = previousButtons[i].GetComponent<Graphic>();
						if(graphic != null) {
							graphic.SetAlpha(0.0f);
						}
					}
					
					for(int i = 0; i < nextButtons.Length; i++) {
						Graphic graphic = nextButtons[i].GetComponent<Graphic>();
						if(graphic != null) {
							graphic.SetAlpha(0.0f);
						}
					}
				} else {
					UpdateButtons();
				}
				
				wasSelected = isSelected;
			}
			
			// Both directions may fire in the same frame.
			if(isSelected) {
				if(InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Previous, true) ||
					(selectOptionsWithLeftAndRight && InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Left, true))) {
					OnPrevious();
				}
				
				if(InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Next, true) ||
					(selectOptionsWithLeftAndRight && InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Right, true))) {
					OnNext();
				}
			}
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			OnSpinnerClick(eventData);
		}
		
		/// <summary>
		/// Shows the pressed state at once, then advances as a label click with no pointer data.
		/// </summary>
		public void OnSubmit(BaseEventData eventData)
		{
			DoStateTransition(SelectionState.Pressed, true);
			OnSpinnerClick(null);
		}

		public override void OnDeselect(BaseEventData eventData) {
			// Holds the show/hide check for two frames after losing selection.
			selectedUpdateLockedFrames = 2;
			base.OnDeselect(eventData);
		}

		/// <summary>
		/// Reused across clicks instead of allocating a list each time.
		/// </summary>
		private List<RaycastResult> clickRaycastResults = new List<RaycastResult>();
		
		protected void OnSpinnerClick(PointerEventData eventData)
		{
			// With no pointer data, as from OnSubmit, the label counts as clicked.
			bool clickInLabel = true;
			if(eventData != null) {
				clickInLabel = mainLabelPanel == null;
				clickRaycastResults.Clear();
				EventSystem.current.RaycastAll(eventData, clickRaycastResults);
				
				// The first hit in raycast order that is an arrow decides, and the label cycle is
				// skipped.
				for(int i = 0; i < clickRaycastResults.Count; i++) {
					for(int j = 0; j < previousButtons.Length; j++) {
						if(clickRaycastResults[i].gameObject == this.previousButtons[j].gameObject) {
							OnPrevious();
							return;
						}
					}
					
					for(int j = 0; j < nextButtons.Length; j++) {
						if(clickRaycastResults[i].gameObject == this.nextButtons[j].gameObject) {
							OnNext();
							return;
						}
					}
					
					if(mainLabelPanel != null) {
						if(mainLabelPanel == clickRaycastResults[i].gameObject) {
							clickInLabel = true;
						}
					}
				}
			}
			
			// Wraps: with 3 labels, index 2 goes to 0. Unlike OnNext, no IsSelected check, flash
			// or onError.
			if(labels.Count > 0 && clickInLabel) {
				currentIndex++;
				if(currentIndex >= labels.Count) {
					currentIndex = 0;
				}
				
				mainLabel.text = labels[currentIndex];
				
				UpdateButtons();
				
				m_OnClick.Invoke();
			}
		}
		
		protected void OnPrevious()
		{
			// Does nothing when not selected; at index 0 while selected it raises onError instead
			// of stepping.
			if(currentIndex > 0 && IsSelected) {
				currentIndex--;
				mainLabel.text = labels[currentIndex];
				
				UpdateButtons();
				
				for(int i = 0; i < previousButtonFlashes.Length; i++) {
					previousButtonFlashes[i].Flash();
				}
				
				m_OnClick.Invoke();
			} else if(currentIndex <= 0 && IsSelected) {
				m_OnError.Invoke();
			}
		}
		
		protected void OnNext()
		{
			// With an empty list Count-1 is -1, so a selected spinner raises onError.
			if(currentIndex < labels.Count - 1 && IsSelected) {
				currentIndex++;
				
				mainLabel.text = labels[currentIndex];
				
				UpdateButtons();
				
				for(int i = 0; i < nextButtonFlashes.Length; i++) {
					nextButtonFlashes[i].Flash();
				}
				
				m_OnClick.Invoke();
			} else if(currentIndex >= labels.Count - 1 && IsSelected) {
				m_OnError.Invoke();
			}
		}
		
		/// <summary>
		/// Previous arrows get 0.25 alpha at the first item and next arrows at the last, 1.0
		/// otherwise; with one or no items both are dimmed.
		/// </summary>
		protected void UpdateButtons() {
			bool firstItem = false;
			bool lastItem = false;
			
			if(labels.Count == 0) {
				firstItem = lastItem = true;
			} else {
				if(currentIndex == 0) {
					firstItem = true;
				}
				
				if(currentIndex >= labels.Count - 1) {
					lastItem = true;
				}
			}
			
			for(int i = 0; i < previousButtons.Length; i++) {
				Graphic graphic = previousButtons[i].GetComponent<Graphic>();
				if(graphic != null) {
					graphic.SetAlpha(firstItem ? 0.25f : 1.0f);
				}
			}
			
			for(int i = 0; i < nextButtons.Length; i++) {
				Graphic graphic = nextButtons[i].GetComponent<Graphic>();
				if(graphic != null) {
					graphic.SetAlpha(lastItem ? 0.25f : 1.0f);
				}
			}
		}
	}
}
