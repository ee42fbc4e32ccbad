/*
 * Plays segments back to back, each optionally preceded by a delay. CacheDelays must run after the
 * last AddSegment and before any lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class VibrationSequence : VibrationTimeline{
	List<VibrationTimeline>	segments = new List<VibrationTimeline>();
	int[] startTimes;
	int totalDuration;
	
	public void AddSegment ( VibrationTimeline segment ) {
		segments.Add( segment );
	}

	public void CacheDelays (int[] delays = null) {
		int t = 0;
		int n = segments.Count;
		startTimes = new int[n];
		bool hasDelays = delays != null;
		for ( int i = 0; i < n; i++ ) {
			t += hasDelays ? delays[i] : 0;
			startTimes[i] = t;
			t += segments[i].GetFrames();
		}
		totalDuration = t;
	}

	public bool HasValuesAt(int t) {
		return !( t < 0 || t >= totalDuration );
	}

	public VibrationValueContainer ValuesAt(int t) {
		int m = 0, i = 0;
		// Segments of 5 and 3 frames with delays {2,1} start at 2 and 8, for a total of 11. At t =
		// 9 the second segment is read at local time 1, and t = 0 returns an empty sample.
		for (; i < startTimes.Length && t >= startTimes[i]; m = startTimes[i], i++);
		i--;
		if ( i < 0 ) {
			return new VibrationValueContainer();
		} else {
			return segments[i].ValuesAt( t - m );
		}
	}

	public void Mute () {
		totalDuration = 0;
	}

	public int GetFrames () {
		return totalDuration;
	}
}
