// Stand-in for the Spine runtime's AnimationState and TrackEntry: tracks of playing entries that advance with the clock
// and raise their events, Complete at the end of each play (every loop when looping), and clear a finished one-shot.
using System.Collections.Generic;

namespace Spine
{
	public class TrackEntry
	{
		public Animation Animation;
		public float Time, EndTime, Delay, Mix = 1, TimeScale = 1;
		public bool Loop;
		/// <summary>The game's time category (World unless set): an entry moves by its category's scale as well (TimeUtils).</summary>
		public TimeScaleType TimeScaleType;
		public event AnimationState.CompleteDelegate Complete;
		public event AnimationState.EventDelegate Event;

		internal void OnComplete(AnimationState state, int index, int loopCount)
		{
			if (Complete != null)
				Complete(state, index, loopCount);
		}

		internal void OnEvent(AnimationState state, int index, Event e)
		{
			if (Event != null)
				Event(state, index, e);
		}
	}

	public class AnimationState
	{
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

		private readonly SkeletonData data;
		private readonly List<TrackEntry> tracks = new List<TrackEntry>();
		public float TimeScale = 1;

		public AnimationState(SkeletonData data)
		{
			this.data = data;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, data.FindAnimation(animationName), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			TrackEntry entry = new TrackEntry();
			entry.Animation = animation;
			entry.Loop = loop;
			entry.EndTime = animation.Duration;
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			tracks[trackIndex] = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < tracks.Count)
				tracks[trackIndex] = null;
		}

		public void ClearTracks()
		{
			tracks.Clear();
		}

		/// <summary>Moves each entry on by delta times the state's, the entry's and its category's scale: a
		/// delay runs out first; events between the old and new time are raised, then Complete for each
		/// end passed. A one-shot already at its end is cleared.</summary>
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
					continue;
				if (!entry.Loop && entry.Time >= entry.EndTime && entry.Delay <= 0)
				{
					tracks[i] = null;
					continue;
				}
				float step = delta * TimeScale * entry.TimeScale * CategoryScale(entry.TimeScaleType);
				if (entry.Delay > 0)
				{
					entry.Delay -= step;
					if (entry.Delay > 0)
						continue;
					step = -entry.Delay;
					entry.Delay = 0;
				}
				float lastTime = entry.Time;
				entry.Time += step;
				if (step > 0)
					RaiseEvents(i, entry, lastTime);
			}
		}

		private static float CategoryScale(TimeScaleType type)
		{
			// The clock's delta already carries the global scale; the other categories add their own.
			return type == TimeScaleType.Global || type == TimeScaleType.Unscaled ? 1f : TimeUtils.GetTimeScale(type);
		}

		private void RaiseEvents(int index, TrackEntry entry, float lastTime)
		{
			float duration = entry.EndTime;
			int lastLoop = 0, loops = 0;
			if (entry.Loop && duration > 0)
			{
				lastLoop = (int)(lastTime / duration);
				loops = (int)(entry.Time / duration);
			}
			for (int loop = lastLoop; loop <= loops; loop++)
			{
				// An event keyed at 0 is raised when the entry starts from 0.
				float from = loop == lastLoop && lastTime == 0 ? -1 : lastTime - loop * duration, to = entry.Time - loop * duration;
				foreach (Timeline timeline in entry.Animation.Timelines)
				{
					EventTimeline events = timeline as EventTimeline;
					if (events == null)
						continue;
					for (int k = 0; k < events.Frames.Length; k++)
					{
						if (events.Frames[k] > from && events.Frames[k] <= to)
							entry.OnEvent(this, index, events.Events[k]);
					}
				}
				bool ended = entry.Loop ? loop < loops : lastTime < duration && entry.Time >= duration;
				if (ended)
					entry.OnComplete(this, index, loop + 1);
				if (GetCurrent(index) != entry)
					return;
			}
		}

		/// <summary>Poses the skeleton from each entry's timelines at its time (scale keys; others need exported data).</summary>
		public void Apply(Skeleton skeleton)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null || entry.Delay > 0)
					continue;
				float time = entry.Loop && entry.EndTime > 0 ? entry.Time % entry.EndTime : entry.Time;
				foreach (Timeline timeline in entry.Animation.Timelines)
				{
					ScaleTimeline scale = timeline as ScaleTimeline;
					if (scale != null)
						scale.Apply(skeleton, time, time, null, entry.Mix);
				}
			}
		}
	}
}
