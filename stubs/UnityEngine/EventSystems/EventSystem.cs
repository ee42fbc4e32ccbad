// Stand-in for Unity's EventSystem: holds the selection (raising OnDeselect/OnSelect on the
// objects' handlers) and each frame updates its input modules and lets the active one process.
// Nothing is drawn, so there are no raycasters and RaycastAll finds nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		[SerializeField]
		private GameObject m_FirstSelected;

		[SerializeField]
		private bool m_sendNavigationEvents = true;

		private GameObject m_CurrentSelected;
		private BaseInputModule m_CurrentInputModule;
		private bool m_SelectionGuard;

		/// <summary>The first enabled event system that is not destroyed.</summary>
		public static EventSystem current
		{
			get
			{
				s_Systems.RemoveAll(system => system == null);
				return s_Systems.Count > 0 ? s_Systems[0] : null;
			}
		}

		public bool sendNavigationEvents
		{
			get { return m_sendNavigationEvents; }
			set { m_sendNavigationEvents = value; }
		}

		public GameObject firstSelectedGameObject
		{
			get { return m_FirstSelected; }
			set { m_FirstSelected = value; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		/// <summary>The object selected before the current selection.</summary>
		public GameObject lastSelectedGameObject { get; private set; }

		public BaseInputModule currentInputModule
		{
			get { return m_CurrentInputModule; }
		}

		public bool alreadySelecting
		{
			get { return m_SelectionGuard; }
		}

		/// <summary>Deselects the current object, then selects the new one; a call made from inside a
		/// select or deselect handler is refused.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("EventSystem: cannot select " + selected + " while a selection change is running.");
				return;
			}

			m_SelectionGuard = true;
			if (selected == m_CurrentSelected)
			{
				m_SelectionGuard = false;
				return;
			}

			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			if (m_CurrentSelected != null)
				lastSelectedGameObject = m_CurrentSelected;
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>Whether the mouse pointer is over an object that handles pointer events.</summary>
		public bool IsPointerOverGameObject()
		{
			return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(-1);
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.DeactivateModule();
				m_CurrentInputModule = null;
			}
			s_Systems.Remove(this);
			base.OnDisable();
		}

		private void ChangeEventModule(BaseInputModule module)
		{
			if (m_CurrentInputModule == module)
				return;
			if (m_CurrentInputModule != null)
				m_CurrentInputModule.DeactivateModule();
			if (module != null)
				module.ActivateModule();
			m_CurrentInputModule = module;
		}

		protected virtual void Update()
		{
			if (current != this)
				return;

			var modules = new List<BaseInputModule>();
			foreach (var module in GetComponents<BaseInputModule>())
			{
				if (module.IsActive())
				{
					modules.Add(module);
					module.UpdateModule();
				}
			}

			// The first supported module that wants to activate takes over; failing that, the
			// current one stays, or the first supported one is taken.
			bool changedModule = false;
			foreach (var module in modules)
			{
				if (module.IsModuleSupported() && module.ShouldActivateModule())
				{
					if (m_CurrentInputModule != module)
					{
						ChangeEventModule(module);
						changedModule = true;
					}
					break;
				}
			}

			if (m_CurrentInputModule == null)
			{
				foreach (var module in modules)
				{
					if (module.IsModuleSupported())
					{
						ChangeEventModule(module);
						changedModule = true;
						break;
					}
				}
			}

			if (!changedModule && m_CurrentInputModule != null && m_CurrentInputModule.IsActive())
				m_CurrentInputModule.Process();
		}
	}
}
