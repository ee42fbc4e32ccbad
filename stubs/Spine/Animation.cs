// Stand-in for the Spine runtime's Animation and EventTimeline: named timelines with a duration, and the key searches the timelines use.
namespace Spine
{
	public class Animation
	{
		public string Name;
		public float Duration;
		public ExposedList<Timeline> Timelines;
		// Set by SpineAnimationProcessor: every timeline, while Timelines keeps only those that change over time.
		public ExposedList<Timeline> OneTimeTimelines;

		public Animation(string name, ExposedList<Timeline> timelines, float duration)
		{
			Name = name;
			Timelines = timelines;
			Duration = duration;
		}

		/// <summary>Index (a multiple of step) of the first key whose time is above target, starting
		/// at hint, an index into values near the answer; the last key if none is above.</summary>
		public static int binarySearch(float[] values, float target, int step, int hint)
		{
			int last = values.Length / step - 1, low = 0, high = last;
			int current = hint / step < 0 ? 0 : hint / step > last ? last : hint / step;
			while (low < high)
			{
				if (values[current * step] <= target)
					low = current + 1;
				else
					high = current;
				current = (low + high) >> 1;
			}
			return (low > last ? last : low) * step;
		}

		/// <summary>Index (a multiple of step) of the first key whose time is above target, or -1.</summary>
		public static int linearSearch(float[] values, float target, int step)
		{
			for (int i = 0; i < values.Length; i += step)
			{
				if (values[i] > target)
					return i;
			}
			return -1;
		}
	}

	/// <summary>Events keyed at times; AnimationState raises them as an entry's time passes them.</summary>
	public class EventTimeline : Timeline
	{
		public float[] Frames;
		public Event[] Events;

		public override bool IsRedundant()
		{
			return false;
		}
	}
}
