using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J39: the options menu's vibration switch (SubMenuOptionsConsole.OnVibrationChanged) turns
	// VibrationManager off: each registered player gets one last sample with no shake in it, and
	// shakes and patterns asked for afterwards are dropped.
	public class VibrationManagerTests
	{
		public VibrationManagerTests()
		{
			PlayerLoop.Reset();
		}

		[Fact]
		public void SwitchingVibrationOffSendsEachPlayerASilentSample()
		{
			VibrationManager manager = Singleton<VibrationManager>.Instance;
			VibrationPlayer pad = new VibrationPlayer();
			List<VibrationValueContainer> samples = new List<VibrationValueContainer>();
			pad.OnVibrate += v => samples.Add(v);
			manager.RegisterVibratableSensor(0, pad);
			pad.SetExternalVibration(new Vector3(3f, 0f, 0f));

			manager.SetVibrationEnabled(false);
			Assert.False(manager.VibrationEnabled);
			VibrationValueContainer last = Assert.Single(samples);
			Assert.Equal(0f, last.lowFreqAmplitude);
			Assert.Equal(0f, last.highFreqAmplitude);

			manager.ApplyShake(new Vector3(3f, 0f, 0f), VibrationMask.ON);
			manager.PlayVibration(VibrationType.HardClick, 0);
			PlayerLoop.RunFrames(5);
			Assert.Single(samples);
		}

		[Fact]
		public void SwitchingVibrationOffStopsAPatternThatIsPlaying()
		{
			VibrationManager manager = Singleton<VibrationManager>.Instance;
			VibrationPlayer pad = new VibrationPlayer();
			List<VibrationValueContainer> samples = new List<VibrationValueContainer>();
			pad.OnVibrate += v => samples.Add(v);
			manager.RegisterVibratableSensor(0, pad);
			pad.SetActiveTimeline(new VibrationSegment { duration = 30, amplitude = 0.8f, lowHighPan = 1f });
			pad.Vibrate(1);
			pad.Vibrate(1);
			Assert.Equal(0.8f, samples[1].highFreqAmplitude);

			manager.SetVibrationEnabled(false);
			Assert.Equal(3, samples.Count);
			Assert.Equal(0f, samples[2].lowFreqAmplitude);
			Assert.Equal(0f, samples[2].highFreqAmplitude);
			Assert.False(pad.HasNextFrame());
		}
	}
}
