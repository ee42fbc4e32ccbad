// Stand-in for WellFired uSequencer's USSequencer: plays the USEventBase components below it on the engine clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WellFired
{
	public class USSequencer : MonoBehaviour
	{
		[SerializeField]
		private float duration = 10f;
		[SerializeField]
		private float playbackRate = 1f;

		[NonSerialized]
		private float runningTime;
		[NonSerialized]
		private bool isPlaying;
		[NonSerialized]
		private int rewinds;
		[NonSerialized]
		private List<USEventBase> events;
		[NonSerialized]
		private HashSet<USEventBase> fired = new HashSet<USEventBase>();
		[NonSerialized]
		private HashSet<USEventBase> ended = new HashSet<USEventBase>();

		/// <summary>
		/// Raised when the running time reaches Duration; the sequence is then back at its start.
		/// </summary>
		public Action<USSequencer> PlaybackFinished;

		public float Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public float PlaybackRate
		{
			get { return playbackRate; }
			set { playbackRate = value; }
		}

		public bool IsPlaying
		{
			get { return isPlaying; }
		}

		/// <summary>
		/// Setting it back lets the events after the new time fire again.
		/// </summary>
		public float RunningTime
		{
			get { return runningTime; }
			set
			{
				if (events != null)
				{
					foreach (USEventBase e in events)
					{
						if (e.FireTime >= value)
						{
							fired.Remove(e);
						}
						if (e.FireTime + e.Duration >= value)
						{
							ended.Remove(e);
						}
					}
				}
				runningTime = value;
			}
		}

		public USTimelineContainer[] TimelineContainers
		{
			get { return GetComponentsInChildren<USTimelineContainer>(); }
		}

		/// <summary>
		/// Starts from the start, or goes on from where a pause or a set RunningTime left it.
		/// </summary>
		public void Play()
		{
			if (events == null || (runningTime == 0f && fired.Count == 0))
			{
				events = GetComponentsInChildren<USEventBase>().OrderBy(e => e.FireTime).ToList();
				fired = new HashSet<USEventBase>();
				ended = new HashSet<USEventBase>();
			}
			isPlaying = true;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		/// <summary>
		/// Stops the events that have fired and goes back to the start.
		/// </summary>
		public void Stop()
		{
			if (events != null)
			{
				foreach (USEventBase e in events)
				{
					if (fired.Contains(e) && e != null)
					{
						e.StopEvent();
					}
				}
			}
			Rewind();
		}

		/// <summary>
		/// Fires, runs and ends every event the jump passes over.
		/// </summary>
		public void SkipTimelineTo(float time)
		{
			if (events == null)
			{
				Play();
				isPlaying = false;
			}
			AdvanceTo(time);
		}

		private void Update()
		{
			if (isPlaying)
			{
				AdvanceTo(runningTime + Time.deltaTime * playbackRate);
			}
		}

		private void AdvanceTo(float time)
		{
			runningTime = Mathf.Min(time, duration);
			int run = rewinds;
			foreach (USEventBase e in events.ToArray())
			{
				if (run != rewinds)
				{
					// An event stopped the sequence.
					return;
				}
				if (e == null || ended.Contains(e))
				{
					continue;
				}
				if (!fired.Contains(e))
				{
					if (runningTime < e.FireTime)
					{
						continue;
					}
					fired.Add(e);
					e.FireEvent();
				}
				if (e.Duration <= 0f)
				{
					ended.Add(e);
				}
				else if (runningTime >= e.FireTime + e.Duration)
				{
					ended.Add(e);
					e.ProcessEvent(e.Duration);
					e.EndEvent();
				}
				else
				{
					e.ProcessEvent(runningTime - e.FireTime);
				}
			}
			if (time >= duration)
			{
				Rewind();
				if (PlaybackFinished != null)
				{
					PlaybackFinished(this);
				}
			}
		}

		private void Rewind()
		{
			rewinds++;
			isPlaying = false;
			runningTime = 0f;
			fired.Clear();
			ended.Clear();
		}
	}
}
