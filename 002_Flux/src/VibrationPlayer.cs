/*
 * Produces the vibration sample stream for one player. Each Vibrate step draws samples from the
 * active timeline, one frame each, mixes in a small bonus from the latest external shake, and
 * hands the result to OnVibrate listeners. The shake bonus applies only to the first three samples
 * after a new or renewed shake, so a steady shake does not boost every frame.
 */
using UnityEngine;

public class VibrationPlayer {
	private readonly static float maxExternalMagnitude = 5f;
	private readonly static float halfMaxExternalBonus = 0.2f;
	private readonly static int maxHeldExternalFrames = 3;

	private VibrationTimeline activeTimeline = null;
	private Vector3 externalVibration = Vector3.zero;
	private int heldExternalFrames = 0;
	private int framesWithoutExternalVibrate = 0;
	private int frame = 0;
	private VibrationValueContainer accumVibrationContainer = new VibrationValueContainer();

	public delegate void VibrationEvent ( VibrationValueContainer v );
	public event VibrationEvent OnVibrate = null;

	private VibrationValueContainer GetNextSample () {
		VibrationValueContainer v = new VibrationValueContainer();
		if ( activeTimeline != null && activeTimeline.HasValuesAt( frame ) ) {
			v = activeTimeline.ValuesAt( frame++ );
		}
		return AddExternalVibration( v );
	}

	private VibrationValueContainer AddExternalVibration ( VibrationValueContainer v ) {
		// Don't add external vibration for every frame, all the time
		if ( heldExternalFrames++ >= maxHeldExternalFrames ) {
			framesWithoutExternalVibrate++;
			return v;
		}

		// The bonus is (log base 5 of the shake magnitude + 1) / 2, capped at 0.2. Magnitude 1
		// gives 0.5, which is capped to 0.2; magnitude 0.2 or less gives 0 or below and adds
		// nothing.
		float bonus = Mathf.Min( ( Mathf.Log( externalVibration.magnitude, maxExternalMagnitude ) + 1f ) / 2f, halfMaxExternalBonus );
		if ( bonus > 0f ) {
			// The bonus is split in proportion to the current amplitudes: low 0.3 and high 0.1
			// with bonus 0.2 add 0.15 and 0.05. A silent sample gets the full bonus on both
			// motors.
			float m = Mathf.Max( v.lowFreqAmplitude + v.highFreqAmplitude );
			float lfp = 1f, hfp = 1f;
			if ( m != 0f ) {
				lfp = v.lowFreqAmplitude / m;
				hfp = v.highFreqAmplitude / m;
			}
			v.lowFreqAmplitude += bonus * lfp;
			v.highFreqAmplitude += bonus * hfp;
		}

		return v;
	}

	public void Vibrate ( int numFrames ) {
		// sample rate goes here, for simplicity we call Vibrate once every frame and just use frame number
		if ( OnVibrate != null ) {
			if ( numFrames == 1 ) {
				OnVibrate( GetNextSample() );
			} else if ( numFrames > 1 ) {
				// Several steps are merged into one callback: high amplitude keeps the largest
				// value, low amplitude keeps the smallest, and both frequencies are averaged. With
				// no listener, no sample is drawn and the timeline does not advance.
				accumVibrationContainer.Reset();
				accumVibrationContainer.highFreqValue = accumVibrationContainer.lowFreqValue = 0f;
				for ( int i = 0; i < numFrames; ++i ) {
					VibrationValueContainer v = GetNextSample();
					accumVibrationContainer.highFreqAmplitude = ( i == 0 ) ? ( v.highFreqAmplitude ) : ( Mathf.Max( accumVibrationContainer.highFreqAmplitude, v.highFreqAmplitude ) );
					accumVibrationContainer.highFreqValue += v.highFreqValue;
					accumVibrationContainer.lowFreqAmplitude = ( i == 0 ) ? ( v.lowFreqAmplitude ) : ( Mathf.Min( accumVibrationContainer.lowFreqAmplitude, v.lowFreqAmplitude ) );
					accumVibrationContainer.lowFreqValue += v.lowFreqValue;
				}
				accumVibrationContainer.highFreqValue /= numFrames;
				accumVibrationContainer.lowFreqValue /= numFrames;
				OnVibrate( accumVibrationContainer );
			}
		}
	}

	public bool HasNextFrame () {
		return activeTimeline != null && activeTimeline.HasValuesAt( frame + 1 );
	}

	public void SetExternalVibration ( Vector3 v ) {
		if ( !externalVibration.Equals( v ) || framesWithoutExternalVibrate >= maxHeldExternalFrames ) {
			heldExternalFrames = 0;
			externalVibration = v;
		}
		framesWithoutExternalVibrate = 0;
	}

	public void SetActiveTimeline ( VibrationTimeline t ) {
		// Empty timelines are ignored, so they cannot stop a pattern that is already playing; null
		// stops it.
		if ( t != null && !t.HasValuesAt( 0 ) ) {
			return;
		}

		activeTimeline = t;
		frame = 0;
	}
}
