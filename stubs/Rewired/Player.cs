// Stand-in for Rewired's Player: player 0 has the keyboard and mouse and reads each action from the Input axis of the same name;
// player n has joystick n and reads each action from its own Input axis, "Player<n+1>/<action>".
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public sealed class Player
	{
		public sealed class ControllerHelper
		{
			public sealed class MapHelper
			{
				// No controller maps are configured (they come from the editor data), so no action is mapped.
				public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
				{
					return null;
				}

				public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
				{
					return null;
				}
			}

			private readonly int playerId;
			public readonly MapHelper maps = new MapHelper();

			internal ControllerHelper(int playerId)
			{
				this.playerId = playerId;
			}

			public IList<Joystick> Joysticks
			{
				get
				{
					List<Joystick> joysticks = new List<Joystick>();
					IList<Joystick> all = ReInput.controllers.Joysticks;
					if (playerId < all.Count)
						joysticks.Add(all[playerId]);
					return joysticks;
				}
			}

			public int joystickCount
			{
				get { return Joysticks.Count; }
			}

			public bool hasKeyboard
			{
				get { return playerId == 0; }
			}

			public bool hasMouse
			{
				get { return playerId == 0; }
			}

			public Controller GetLastActiveController()
			{
				if (hasKeyboard)
					return new Controller(ControllerType.Keyboard);
				return joystickCount > 0 ? Joysticks[0] : null;
			}
		}

		private readonly int id;
		// The frame on which each held action was first seen held.
		private readonly Dictionary<string, int> heldSince = new Dictionary<string, int>();
		public readonly ControllerHelper controllers;

		internal Player(int id)
		{
			this.id = id;
			controllers = new ControllerHelper(id);
		}

		public bool isPlaying
		{
			get { return true; }
		}

		/// Player 0 reads the Input axis named as the action ("Menu"); player n reads "Player<n+1>/<action>" ("Player2/Menu").
		public float GetAxis(string actionName)
		{
			return Input.GetAxis(id == 0 ? actionName : "Player" + (id + 1) + "/" + actionName);
		}

		// The stand-in Input does no smoothing, so the raw value is the same.
		public float GetAxisRaw(string actionName)
		{
			return GetAxis(actionName);
		}

		public bool GetButton(string actionName)
		{
			bool held = GetAxis(actionName) != 0f;
			if (!held)
				heldSince.Remove(actionName);
			else if (!heldSince.ContainsKey(actionName))
				heldSince[actionName] = Time.frameCount;
			return held;
		}

		public bool GetButtonDown(string actionName)
		{
			return GetButton(actionName) && heldSince[actionName] == Time.frameCount;
		}
	}
}
