using UnityEngine;

public class VibrationValueContainer {

	// Low resonant freq is about 30hz lower tuned on the top frequency of the DualShock's "low frequency" motor.
	public static readonly int lowResonant = 160;
	// High resonant freq is about 40hz higher tuned on the bottom frequency of the DualShock's "high frequency" motor.
	public static readonly float highResonant = 320f;
	public float lowFreqAmplitude; // 0-100, linear response
	public float lowFreqValue; // 40-350hz
	public float highFreqAmplitude; // 0-100, linear response
	public float highFreqValue; // 40-350hz

	public VibrationValueContainer () {
		lowFreqAmplitude = 0f;
		lowFreqValue = lowResonant / 2;
		highFreqAmplitude = 0f;
		highFreqValue = highResonant / 2f;
	}

	public void Reset () {
		lowFreqAmplitude = 0f;
		lowFreqValue = lowResonant / 2;
		highFreqAmplitude = 0f;
		highFreqValue = highResonant / 2f;
	}

	// Amplitude relative to logarithmic difference between freq value and resonant frequency
	// Definitely a heuristic calculation, needs tuning
	// Need to determine the effect on compression speeds to determine the amount of damping between the two motors
	// (i.e. does the high-freq motor do much besides mirroring?)
	public float CombinedHigh () {
		return Combine( highFreqValue, highFreqAmplitude, highResonant );
	}

	public float CombinedLow () {
		return Combine( lowFreqValue, lowFreqAmplitude, lowResonant );
	}

	private float Combine ( float freq, float amp, float res ) {
		// Boxes a float and compares it to an int, which is never equal, so this early return is
		// never taken.
		if ( object.Equals( amp, 0 ) || object.Equals( freq, 0 ) ) {
			return 0;
		}
		// Amplitude falls off with the log distance from resonance; for example, a frequency at
		// twice resonance gives amp / (0.693 + 1).
		return ( amp / ( Mathf.Abs( Mathf.Log( freq / res, 2.718f ) ) + 1 ) );
	}

	public override string ToString () {
		return string.Format( "Low: ({0}hz {1}), High: ({2}hz {3})", lowFreqValue, lowFreqAmplitude, highFreqValue, highFreqAmplitude );
	}
}
