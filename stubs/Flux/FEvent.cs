// Stand-in for the Flux cutscene editor's FEvent: a span of frames on a sequence acting on its owner transform.
using System;
using UnityEngine;

namespace Flux
{
	public abstract class FEvent : MonoBehaviour
	{
		[SerializeField]
		private Transform _owner;
		[SerializeField]
		private int _start;
		[SerializeField]
		private int _end = 1;

		/// <summary>
		/// The object the event's track acts on.
		/// </summary>
		public Transform Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		/// <summary>
		/// First frame of the event.
		/// </summary>
		public int Start
		{
			get { return _start; }
			set { _start = value; }
		}

		/// <summary>
		/// Frame at which the event finishes.
		/// </summary>
		public int End
		{
			get { return _end; }
			set { _end = value; }
		}

		private FSequence Sequence
		{
			get { return GetComponentInParent<FSequence>(); }
		}

		public float StartTime
		{
			get { return _start / (float)Sequence.FrameRate; }
		}

		public float EndTime
		{
			get { return _end / (float)Sequence.FrameRate; }
		}

		public float LengthTime
		{
			get { return (_end - _start) / (float)Sequence.FrameRate; }
		}

		internal void Init()
		{
			SetDefaultValues();
			OnInit();
		}

		internal void Trigger(float timeSinceTrigger)
		{
			OnTrigger(timeSinceTrigger);
		}

		internal void UpdateEvent(float timeSinceTrigger)
		{
			OnUpdateEvent(timeSinceTrigger);
		}

		internal void Finish()
		{
			OnFinish();
		}

		internal void Stop()
		{
			OnStop();
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnTrigger(float timeSinceTrigger)
		{
		}

		protected virtual void OnUpdateEvent(float timeSinceTrigger)
		{
		}

		protected virtual void OnFinish()
		{
		}

		protected virtual void OnStop()
		{
		}

		/// <summary>
		/// Fills in the values a new event starts with.
		/// </summary>
		protected virtual void SetDefaultValues()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class FEventAttribute : Attribute
	{
		public FEventAttribute(string menu)
		{
		}
	}
}
