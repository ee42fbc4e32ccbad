// Stand-in for WellFired uSequencer's USTimelineContainer: the timelines of one affected object within a sequence.
using UnityEngine;

namespace WellFired
{
	public class USTimelineContainer : MonoBehaviour
	{
		public Transform AffectedObject;
		public string affectedObjectPath;
	}
}
