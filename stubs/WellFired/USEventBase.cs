// Stand-in for WellFired uSequencer's USEventBase: an event on a sequence's timeline, fired, processed and ended by its USSequencer.
using UnityEngine;

namespace WellFired
{
	public abstract class USEventBase : MonoBehaviour
	{
		[SerializeField]
		private float firetime;
		[SerializeField]
		private float duration = -1f;

		/// <summary>
		/// Seconds into the sequence at which the event fires.
		/// </summary>
		public float FireTime
		{
			get { return firetime; }
			set { firetime = value; }
		}

		/// <summary>
		/// Seconds the event runs for; zero or less fires it only.
		/// </summary>
		public float Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public USSequencer Sequence
		{
			get { return GetComponentInParent<USSequencer>(); }
		}

		/// <summary>
		/// The object of the timeline container the event sits under.
		/// </summary>
		public GameObject AffectedObject
		{
			get
			{
				USTimelineContainer container = GetComponentInParent<USTimelineContainer>();
				return container != null && container.AffectedObject != null ? container.AffectedObject.gameObject : null;
			}
		}

		public abstract void FireEvent();

		/// <summary>
		/// Called while the event runs, with the seconds since it fired.
		/// </summary>
		public abstract void ProcessEvent(float runningTime);

		public virtual void EndEvent()
		{
		}

		public virtual void StopEvent()
		{
		}

		public virtual void UndoEvent()
		{
		}
	}
}
