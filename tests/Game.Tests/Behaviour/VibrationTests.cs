/*
 * Checks that a VibrationPlayer, given a VibrationSequence as its active timeline, reports one
 * sample per Vibrate call through OnVibrate. It also checks that the sequence plays its segments
 * one after another, with the cached delays between them. The test records the high- and
 * low-frequency amplitudes of every frame and compares the whole lists.
 */
using System.Collections.Generic;
using UnityEngine.StandIn;
using Xunit;

// Rumble (J39): a VibrationPlayer samples its active VibrationTimeline once a frame; a
// VibrationSequence plays its segments back to back with their delays.
public class VibrationTests
{
	public VibrationTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void SequencePlaysItsSegmentsInTurnWithTheDelayBetween()
	{
		// lowHighPan 1 sends this segment's amplitude wholly to the high channel, and -1 sends the
		// next one wholly to the low channel, as the expected arrays show.
		VibrationSegment high = new VibrationSegment { duration = 2, amplitude = 0.8f, lowHighPan = 1f };
		VibrationSegment low = new VibrationSegment { duration = 2, amplitude = 0.4f, lowHighPan = -1f };
		VibrationSequence sequence = new VibrationSequence();
		sequence.AddSegment(high);
		sequence.AddSegment(low);
		// Trace with delays 0 and 2 and two 2-frame segments: high fills frames 0-1, frames 2-3
		// are the gap, low fills 4-5, and frame 6 is past the end, so both amplitudes are 0 and
		// HasNextFrame is false.
		sequence.CacheDelays(new int[] { 0, 2 });

		VibrationPlayer player = new VibrationPlayer();
		List<float> highAmp = new List<float>();
		List<float> lowAmp = new List<float>();
		player.OnVibrate += v => { highAmp.Add(v.highFreqAmplitude); lowAmp.Add(v.lowFreqAmplitude); };
		player.SetActiveTimeline(sequence);
		for (int i = 0; i < 7; i++)
		{
			player.Vibrate(1);
		}

		Assert.Equal(new float[] { 0.8f, 0.8f, 0f, 0f, 0f, 0f, 0f }, highAmp.ToArray());
		Assert.Equal(new float[] { 0f, 0f, 0f, 0f, 0.4f, 0.4f, 0f }, lowAmp.ToArray());
		Assert.False(player.HasNextFrame());
	}
}
