/*
 * Selectable list control that shows the chosen ListItem's label in mainLabel and, when pressed,
 * opens a panel of option buttons cloned from optionButtonPrefab into a grid. Opening rebuilds the
 * buttons from items with SetData, resets the scroll, remembers the current EventSystem selection
 * and selects the chosen option's button; closing puts the remembered selection back. While the
 * list is open, Update scrolls the panel with the mouse wheel and closes the list once the
 * selection leaves both the list and its buttons. The chosen option's button stays
 * non-interactable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Drop Down List", 30)]
    public class DropDownList : Selectable, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// FormerlySerializedAs loads values saved under the name onClick into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("onClick")]
        private Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();

        /// <summary>
        /// Its height follows the number of visible options and is set in UpdateBackground.
        /// </summary>
        public RectTransform   expandBackground        = null;
        public bool            limitDisplayedOptions   = false;
        /// <summary>
        /// Used only when limitDisplayedOptions is true.
        /// </summary>
        public int             maxDisplayedOptions     = 0;
        public Button          optionButtonPrefab      = null;
        [SerializeField]
        public ListItem[]	   items                      = null;
        /// <summary>
        /// Container of the option buttons. Its local y is the scroll offset: 0 at the top, plus
        /// one cell height for each option scrolled past.
        /// </summary>
        public RectTransform   optionsParent			= null;
		public GridLayoutGroup gridLayoutGroup			= null;
        public Text            mainLabel                = null;

        public float            scrollSensitivity       = 1.0f;

        private bool					_initialized    = false;
        /// <summary>
        /// Option buttons in list order, possibly followed by hidden buttons left over from a
        /// longer earlier list; while the list is open, button i shows items[i].
        /// </summary>
        private List<Button>			_optionButtons  = new List<Button>();
        private int                     _selectedIndex  = 0;
        private GameObject              oldSelection    = null;

        protected DropDownList()
        {
        }

        public bool IsOpen { get; private set; }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            private set
            {
                _selectedIndex = value;
            }
        }

        public ListItem SelectedItem
        {
            get
            {
                return items[SelectedIndex];
            }
        }

        public Button.ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        protected override void OnEnable()
        {
            // Initialize runs first so that an adopted prefab button is included when
            // UpdateSelectedIndex sets the interactable flags.
            Initialize();
            UpdateSelectedIndex();
            this.IsOpen = false;

            base.OnEnable();
            if (optionsParent != null)
			{
				optionsParent.gameObject.SetActive(false);
			}
        }

        protected override void OnDisable()
        {
            // Closing through Toggle restores the remembered selection and collapses the
            // background before the component goes inactive.
            if (this.IsOpen)
            {
                this.Toggle();
            }

            base.OnDisable();
        }

        void Update()
        {
            if (this.IsOpen)
            {
                // Wheel up gives a positive y and so a negative delta, which moves the panel back
                // toward 0, the top.
                float delta = -(Input.mouseScrollDelta.y * this.scrollSensitivity);
                if (Mathf.Abs(delta) > 0.0f)
                {
                    float opY = this.optionsParent.localPosition.y;
                    float cellY = this.gridLayoutGroup.cellSize.y;
                    float limitLower = 0.0f;
                    // Example: 10 items, 4 shown, cell 30 gives an upper limit of 180. When all
                    // items fit, the limit stays at zero.
                    float limitUpper = Mathf.Max(0.0f, (this.items.Length - (this.limitDisplayedOptions ? this.maxDisplayedOptions : this.items.Length)) * cellY);
                    float newY = Mathf.Clamp(opY + delta, limitLower, limitUpper);
                    this.optionsParent.localPosition = new Vector3(this.optionsParent.localPosition.x, newY, this.optionsParent.localPosition.z);
                }
                // The list stays open while the selection is one of its option buttons or the list
                // itself; anything else, including no selection, closes it.
                bool found = false;
                for (int i = 0; i < this._optionButtons.Count; ++i)
                {
                    if (this._optionButtons[i].gameObject == EventSystem.current.currentSelectedGameObject)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found && this.gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    found = true;
                }

                if (!found)
                {
                    this.Toggle();
                }
            }
        }
        
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // A prefab reference that has a parent is adopted as option button 0 and hidden, so
            // SetData reuses it instead of cloning a button for the first option.
            if (optionButtonPrefab != null && optionButtonPrefab.transform.root != optionButtonPrefab.transform)
            {
                _optionButtons.Add(optionButtonPrefab);
                optionButtonPrefab.gameObject.SetActive(false);
            }

            _initialized = true;
        }
        
        public void SetSelected(ListItem item)
        {
            if (items.Contains(item))
            {
                this.SetSelected(Array.IndexOf(items, item));
            }
        }
        
        public void SetSelected(int index)
        {
            // Passing the index that is already selected does nothing, so the label and button
            // states are not rewritten.
            if (index != this.SelectedIndex)
            {
                this.SelectedIndex = index;
                this.UpdateSelectedIndex();
            }
        }


        public void SetData(ListItem[] items)
        {
            // Ignored outside play mode and for null, which leaves the earlier items and buttons
            // as they were.
            if (!Application.isPlaying)
            {
                return;
            }
            
            if (items == null)
            {
                return;
            }

            this.items = items;

            for (int i = 0; i < items.Length; ++i)
            {
                // The pool grows by cloning the prefab into the grid, placed last so that sibling
                // order matches list order.
                if (_optionButtons.Count <= i)
                {
                    _optionButtons.Add(Instantiate(optionButtonPrefab));
                    _optionButtons[i].transform.SetParent(this.gridLayoutGroup.transform, false);
                    _optionButtons[i].transform.localScale = Vector3.one;
                    _optionButtons[i].transform.localPosition = Vector3.zero;
                    _optionButtons[i].GetComponent<RectTransform>().SetAsLastSibling();
                }
                
                _optionButtons[i].gameObject.SetActive(true);
                // Each button links up to the one before it, and that one links down to it: for 3
                // items, 1 points up to 0 and 0 down to 1, then 2 points up to 1 and 1 down to 2.
                if (i != 0)
                {
                    _optionButtons[i].ClearNavigation();
                    var nav = _optionButtons[i].navigation;
                    nav.mode = Navigation.Mode.Explicit;
                    nav.selectOnUp = _optionButtons[i - 1];
                    _optionButtons[i].navigation = nav;

                    nav = _optionButtons[i - 1].navigation;
                    nav.selectOnDown = _optionButtons[i];
                    _optionButtons[i - 1].navigation = nav;
                }
                else
                {
                    _optionButtons[i].ClearNavigation();
                    var nav = _optionButtons[i].navigation;
                    nav.mode = Navigation.Mode.Explicit;
                    _optionButtons[i].navigation = nav;
                }

                // Labels are written only for buttons that are active in the hierarchy; Toggle
                // activates optionsParent before calling this, so on opening they all get their
                // text.
                if (_optionButtons[i].gameObject.activeInHierarchy)
                {
                    _optionButtons[i].GetComponentInChildren<Text>().text = items[i].label;
                }
            }
            // Surplus buttons are hidden, not destroyed: 3 items with 5 buttons hides buttons 3
            // and 4.
            for (int i = items.Length; i < _optionButtons.Count; ++i)
            {
                _optionButtons[i].gameObject.SetActive(false);
            }

            UpdateSelectedIndex();
        }
        
        public void OnOptionsBtnClick(Button arg)
        {
            // The clicked button's position in the pool becomes the new index; Press then closes
            // the open list and fires onClick.
            this._selectedIndex = _optionButtons.IndexOf(arg);
            this.UpdateSelectedIndex();
            Press();
        }

        public void Toggle()
        {
            this.IsOpen = !this.IsOpen;

            if (this.optionsParent != null)
            {
                this.optionsParent.gameObject.SetActive(this.IsOpen);
            }

            if (this.IsOpen)
            {
                // Rebuilding here picks up items assigned since the last opening; the scroll then
                // returns to the top before the chosen option's button takes the selection.
                this.SetData(items);
                this.optionsParent.localPosition = Vector3.zero;
                this.oldSelection = EventSystem.current.currentSelectedGameObject;
                EventSystem.current.SetSelectedGameObject(_optionButtons[this.SelectedIndex].gameObject);
            }
            else
            {
                // Skipped when no selection was remembered or when no EventSystem exists.
                if (this.oldSelection != null && EventSystem.current != null)
                {
                    EventSystem.current.SetSelectedGameObject(oldSelection);
                }
            }
            this.UpdateBackground();
        }

        private void UpdateSelectedIndex()
        {
            this.mainLabel.text = items[_selectedIndex].label;
            for (int i = 0; i < _optionButtons.Count; ++i)
            {
                // The chosen option's button is made non-interactable; DropdownItem unlocks it
                // while it is selected without the pointer over it.
                _optionButtons[i].interactable = (i != _selectedIndex);
            }
        }

        private void UpdateBackground()
        {
            if (this.expandBackground != null && gridLayoutGroup != null)
            {
                Vector2 newSizeDelta = this.expandBackground.sizeDelta;
                // Example: 10 buttons, a limit of 4 and a cell height of 30 give an open
                // background of 120, and 0 when closed. Every pooled button counts here, hidden
                // ones included.
                int buttonCount = limitDisplayedOptions && maxDisplayedOptions < _optionButtons.Count ? maxDisplayedOptions : _optionButtons.Count;
                newSizeDelta.y = this.IsOpen ? buttonCount * gridLayoutGroup.cellSize.y : 0.0f;
                this.expandBackground.sizeDelta = newSizeDelta;
            }

            if (this.optionsParent != null && gridLayoutGroup != null)
            {
                var newSizeDelta = this.optionsParent.sizeDelta;
                // The container's height covers every pooled button, whether the list is open or
                // closed.
                newSizeDelta.y = this._optionButtons.Count * gridLayoutGroup.cellSize.y;
                this.optionsParent.sizeDelta = newSizeDelta;
            }
        }

        public void Press()
        {
            if (!this.IsActive() || !this.IsInteractable())
                return;

            // onClick fires after the toggle, on opening and closing alike.
            this.Toggle();

            m_OnClick.Invoke();
        }

        public void ScrollTo(Button item)
        {
            int itemIndex = _optionButtons.IndexOf(item);
            // Only lists with limitDisplayedOptions scroll here, and only for buttons that are in
            // the pool.
            if (this.optionsParent != null && itemIndex >= 0 && gridLayoutGroup != null && this.limitDisplayedOptions)
            {
                // Example: cell 30 and y 60 give top index 2, so with 4 shown, options 2 to 5 are
                // visible. Item 7 moves the top to 4 (y 120), item 0 moves it to 0, and items
                // already visible leave it unchanged.
                var topItemIndex = Mathf.CeilToInt(this.optionsParent.localPosition.y / gridLayoutGroup.cellSize.y);
                int newTopIndex = topItemIndex;
                if (itemIndex > topItemIndex + this.maxDisplayedOptions - 1)
                {
                    newTopIndex += itemIndex - (topItemIndex + this.maxDisplayedOptions - 1);
                }
                if (itemIndex < topItemIndex)
                {
                    newTopIndex -= topItemIndex - itemIndex;
                }
                this.optionsParent.localPosition = new Vector3(this.optionsParent.localPosition.x, newTopIndex * gridLayoutGroup.cellSize.y, this.optionsParent.localPosition.z);
            }
        }


		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();

			// if we get set disabled during the press
	        // don't run the coroutine.
	        if (!IsActive() || !IsInteractable())
	            return;

	        // Shows the pressed state, which OnFinishSubmit reverts once the colour fade time has
	        // passed.
	        DoStateTransition(SelectionState.Pressed, false);
	        StartCoroutine(OnFinishSubmit());
		}

        private IEnumerator OnFinishSubmit()
		{
			// Counts unscaled time, so the revert still happens while Time.timeScale is 0.
			var fadeTime = colors.fadeDuration;
			var elapsedTime = 0f;

			while (elapsedTime < fadeTime)
			{
				elapsedTime += Time.unscaledDeltaTime;
				yield return null;
			}

            DoStateTransition(currentSelectionState, false);
		}
    }
}
