// Stand-in for Unity's CanvasScaler, AspectRatioFitter, Mask, Dropdown and InputField (nothing is
// drawn or laid out): the components and the values the game sets on them. Nothing is typed into
// an InputField here: whoever enters a line raises its onEndEdit with the line.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
	}

	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField]
		private float m_AspectRatio = 1;

		public float aspectRatio
		{
			get { return m_AspectRatio; }
			set { m_AspectRatio = value; }
		}
	}

	public class Mask : UIBehaviour
	{
	}

	public class Dropdown : Selectable
	{
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}
	}
}
