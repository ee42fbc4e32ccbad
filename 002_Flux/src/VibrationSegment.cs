/*
 * A single vibration pattern, a fixed number of frames long, with constant frequencies. Its
 * amplitude can ramp up at the start and down at the end on a logarithmic curve, and lowHighPan
 * splits it between the low and high motor.
 */
using UnityEngine;

public class VibrationSegment : VibrationTimeline {
	private float _lowHighPan;
	private float _logBase;
	private int transitionFrames;
	private float scaledLerp;

	public VibrationSegment () {
		highFreq = 320f;
		lowFreq = 160f;
		amplitude = 0.5f;
		lowHighPan = 0.0f;
		leftRightPan = 0.0f;
		vibrateDirection = VibrateDirection.BOTH;
		logBase = 2f;
		dieAmp = 0f;
		duration = 1;
		modulation = 1;
	}

	public VibrationSegment ( VibrationSegment other ) {
		highFreq = other.highFreq;
		lowFreq = other.lowFreq;
		amplitude = other.amplitude;
		lowHighPan = other.lowHighPan;
		leftRightPan = other.leftRightPan;
		vibrateDirection = other.vibrateDirection;
		logBase = other.logBase;
		dieAmp = other.dieAmp;
		duration = other.duration;
		modulation = other.modulation;
	}
			
	public float highFreq {
		get; set;
	}

	public float lowFreq {
		get; set;
	}

	public float amplitude {
		get; set;
	}// project to [0,1]

	public float lowHighPan {
		get { return _lowHighPan; }
		set { 
			_lowHighPan = value; 
			// Caches the high-motor share: pan -1 gives 0, 0 gives 0.5, and 1 gives 1.
			scaledLerp = ( lowHighPan + 1f ) / 2f;
		}
	}// project to [-1,1]

	public float leftRightPan {
		get; set;
	}// project to [-1,1]

	public VibrateDirection vibrateDirection {
		get; set;
	}

	public float logBase {
		get { return _logBase; }
		set { 
			_logBase = value; 
			// Each ramp lasts ceil(logBase) frames; the default base 2 gives 2 frames.
			transitionFrames = Mathf.CeilToInt( _logBase );
		}
	}

	public int modulation {
		get; set;
	} // This is how much we slow the vibration down (It modulates -> i.e. - 1 is newest 60Hz vibration, and x is the lowest frequency, 60/x)

	public float dieAmp {
		get; set;
	}

	public int duration {
		get; set;
	}

	public VibrationValueContainer ValuesAt ( int t ) {
		VibrationValueContainer v = new VibrationValueContainer();
		if ( HasValuesAt( t ) ) {
			v.highFreqValue = highFreq;
			v.lowFreqValue = lowFreq;
			float amp = 1f;
			// Frames off the modulation step use amp 0, which yields dieAmp rather than silence.
			if ( ( t % modulation ) != 0 ) {
				amp = 0f;
			} else if ( duration > transitionFrames ) {
				if ( ( vibrateDirection & VibrateDirection.UP ) == VibrateDirection.UP && t < transitionFrames ) {
					// With base 2, frame 0 gives log2(1) = 0 and frame 1 gives 1. The down ramp
					// mirrors this, so the last frame gets 0 and the one before it gets 1.
					// Segments no longer than the ramp play at full amplitude.
					amp = Mathf.Clamp01( Mathf.Log( ( float )( t + 1 ), logBase ) );
				} else if ( ( vibrateDirection & VibrateDirection.DOWN ) == VibrateDirection.DOWN && ( duration - t ) < transitionFrames ) {
					amp = Mathf.Clamp01( Mathf.Log( ( float )( ( duration - t - 1 ) + 1 ), logBase ) );
				}
			}
			v.lowFreqAmplitude = Mathf.Lerp( dieAmp, amplitude, amp ) * ( 1f - scaledLerp );
			v.highFreqAmplitude = Mathf.Lerp( dieAmp, amplitude, amp ) * scaledLerp;
		}
		return v;
	}

	public bool HasValuesAt ( int t ) {
		return !( t < 0 || t >= duration );
	}

	public void Mute () {
		duration = 0;
	}

	public int GetFrames () {
		return duration;
	}
}
