// Stand-in for the Flux cutscene editor's FSequence: plays the FEvent components below it, frame by frame, on the engine clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Flux
{
	public class FSequence : MonoBehaviour
	{
		[SerializeField]
		private int _frameRate = 60;
		[SerializeField]
		private int _length = 600;

		[NonSerialized]
		private float _frame = -1f;
		[NonSerialized]
		private bool _isPlaying;
		[NonSerialized]
		private bool _isPaused;
		[NonSerialized]
		private bool _isFinished;
		[NonSerialized]
		private int _rewinds;
		[NonSerialized]
		private List<FEvent> _events;
		[NonSerialized]
		private HashSet<FEvent> _triggered = new HashSet<FEvent>();
		[NonSerialized]
		private HashSet<FEvent> _finished = new HashSet<FEvent>();

		/// <summary>
		/// Frames per second; changing it while playing speeds the sequence up or slows it down.
		/// </summary>
		public int FrameRate
		{
			get { return _frameRate; }
			set { _frameRate = value; }
		}

		/// <summary>
		/// Length in frames.
		/// </summary>
		public int Length
		{
			get { return _length; }
			set { _length = value; }
		}

		/// <summary>
		/// -1 before the sequence has started.
		/// </summary>
		public int CurrentFrame
		{
			get { return Mathf.FloorToInt(_frame); }
		}

		public bool IsPlaying
		{
			get { return _isPlaying && !_isPaused; }
		}

		public bool IsPaused
		{
			get { return _isPaused; }
		}

		public bool IsFinished
		{
			get { return _isFinished; }
		}

		public void Play()
		{
			if (_events == null)
			{
				Init();
			}
			if (_isFinished)
			{
				Rewind();
			}
			if (_frame < 0f)
			{
				_frame = 0f;
				UpdateEvents();
			}
			_isPlaying = true;
			_isPaused = false;
		}

		public void Pause()
		{
			if (_isPlaying)
			{
				_isPaused = true;
			}
		}

		public void Resume()
		{
			_isPaused = false;
		}

		/// <summary>
		/// Stops the events that have triggered and goes back before the first frame; reset also
		/// has the events initialised again on the next Play.
		/// </summary>
		public void Stop(bool reset = false)
		{
			if (_events != null)
			{
				for (int i = _events.Count - 1; i >= 0; i--)
				{
					if (_events[i] != null && _triggered.Contains(_events[i]))
					{
						_events[i].Stop();
					}
				}
			}
			Rewind();
			if (reset)
			{
				_events = null;
			}
		}

		/// <summary>
		/// Moves to a frame, triggering, updating and finishing the events up to it.
		/// </summary>
		public void SetCurrentFrame(int frame)
		{
			if (_events == null)
			{
				Init();
			}
			if (frame < _frame)
			{
				foreach (FEvent e in _events)
				{
					if (e == null)
					{
						continue;
					}
					if (e.Start >= frame)
					{
						_triggered.Remove(e);
					}
					if (e.End >= frame)
					{
						_finished.Remove(e);
					}
				}
				_isFinished = false;
			}
			_frame = Mathf.Clamp(frame, 0, _length);
			UpdateEvents();
		}

		private void Init()
		{
			_events = GetComponentsInChildren<FEvent>().OrderBy(e => e.Start).ToList();
			_triggered = new HashSet<FEvent>();
			_finished = new HashSet<FEvent>();
			foreach (FEvent e in _events)
			{
				e.Init();
			}
		}

		private void Rewind()
		{
			_rewinds++;
			_isPlaying = false;
			_isPaused = false;
			_isFinished = false;
			_frame = -1f;
			_triggered.Clear();
			_finished.Clear();
		}

		private void Update()
		{
			if (!_isPlaying || _isPaused)
			{
				return;
			}
			_frame = Mathf.Min(_frame + Time.deltaTime * _frameRate, _length);
			UpdateEvents();
			if (_isPlaying && _frame >= _length)
			{
				_isPlaying = false;
				_isFinished = true;
			}
		}

		private void UpdateEvents()
		{
			int run = _rewinds;
			foreach (FEvent e in _events.ToArray())
			{
				if (run != _rewinds)
				{
					// An event stopped the sequence.
					return;
				}
				if (e == null || _finished.Contains(e) || _frame < e.Start)
				{
					continue;
				}
				float timeSinceTrigger = (_frame - e.Start) / _frameRate;
				if (!_triggered.Contains(e))
				{
					_triggered.Add(e);
					e.Trigger(timeSinceTrigger);
				}
				else if (_frame < e.End)
				{
					e.UpdateEvent(timeSinceTrigger);
				}
				if (_frame >= e.End)
				{
					_finished.Add(e);
					e.Finish();
				}
			}
		}
	}
}
