// Stand-in for Rewired's ControlMapper screen (no remapping UI): open until Escape is pressed, then closed.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : MonoBehaviour
	{
		public InputManager rewiredInputManager;
		public LanguageData language;

		public event Action ScreenClosedEvent;

		public bool isOpen { get; private set; }

		public void Open()
		{
			isOpen = true;
		}

		void Update()
		{
			if (isOpen && Input.GetKeyDown(KeyCode.Escape))
			{
				isOpen = false;
				if (ScreenClosedEvent != null)
					ScreenClosedEvent();
			}
		}
	}

	public class LanguageData : ScriptableObject
	{
	}
}
