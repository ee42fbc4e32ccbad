// Stand-in for the Spine runtime's Event and EventData: a keyed event with its int, float and string values.
namespace Spine
{
	public class EventData
	{
		public string Name;
		public int Int;
		public float Float;
	}

	public class Event
	{
		public EventData Data;
		public int Int;
		public float Float;
		public string String;
	}
}
