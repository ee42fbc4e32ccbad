// Stand-in for Rewired's ReInput: two players, and a joystick for each name the engine stand-in's Input reports.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public sealed class PlayerHelper
		{
			/// <summary>
			/// Two players are fixed here, while Rewired takes the count from the Input Manager's
			/// setup.
			/// </summary>
			private readonly List<Player> list = new List<Player> { new Player(0), new Player(1) };

			public int playerCount
			{
				get { return list.Count; }
			}

			public Player GetPlayer(int playerId)
			{
				return playerId >= 0 && playerId < list.Count ? list[playerId] : null;
			}
		}

		public sealed class ControllerHelper
		{
			public IList<Joystick> Joysticks
			{
				get
				{
					List<Joystick> joysticks = new List<Joystick>();
					foreach (string name in Input.GetJoystickNames())
					{
						if (!string.IsNullOrEmpty(name))
							joysticks.Add(new Joystick(joysticks.Count, name));
					}
					return joysticks;
				}
			}

			public int joystickCount
			{
				get { return Joysticks.Count; }
			}
		}

		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();
	}
}
