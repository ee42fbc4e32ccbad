// Stand-in for Rewired's Controller, Joystick, ActionElementMap and their enums.
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Rewired also has a Custom controller type, which this stub lacks.
	/// </summary>
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
	}

	public enum ControllerElementType
	{
		Axis
	}

	public class Controller
	{
		public readonly ControllerType type;

		internal Controller(ControllerType type)
		{
			this.type = type;
		}
	}

	public sealed class Joystick : Controller
	{
		public readonly int id;
		public readonly string name;

		internal Joystick(int id, string name)
			: base(ControllerType.Joystick)
		{
			this.id = id;
			this.name = name;
		}
	}

	public sealed class ActionElementMap
	{
		public ControllerElementType elementType;
		public string elementIdentifierName;
		public int elementIndex;
		public KeyCode keyCode;
	}
}
