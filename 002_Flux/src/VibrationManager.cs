/*
 * Collects per-frame shake vectors for up to two players and feeds them, along with timed
 * vibration patterns, to each player's VibrationPlayer. ApplyShake sums the shakes requested
 * during a frame into a per-player displacement, and LateUpdate marks those slots stale.
 * VibrationUpdate, paced by real time, pushes fresh displacements to the players and steps them
 * forward. Sensors and hero brains are registered by player index, and masks pick players by bit,
 * with bit i for player i. Turning vibration off silences every registered player and clears the
 * displacements.
 */
using UnityEngine;

public class VibrationManager : Singleton<VibrationManager> {
	private VibrationPlayer[] sensors;
	private Vector3[] displacement;
	/// <summary>
	/// True when displacement[i] was written this frame. It decides whether ApplyShake replaces or
	/// adds, and whether VibrationUpdate passes the value on.
	/// </summary>
	private bool[] updated;
	private HeroBrain[] brains;
	private bool isVibrationEnabled = true;

	// Temp update timer variable until we find the snappiness/granularity we want
	private const float m_vibrationInterval = 0.0075f;
	private float lastUpdateTime = 0;
	private float updateAccum = 0;

	private VibrationDefinition[] rumbles;

	// Use this for initialization
	void Awake () {
		sensors = new VibrationPlayer[2];
		displacement = new Vector3[2];
		updated = new bool[2];
		brains = new HeroBrain[2];

		if ( rumbles == null ) {
			rumbles = VibrationDefinition.LoadDefinitions();
		}

		OnVibrationEnabled( isVibrationEnabled );
	}

	// Timer driven vibration update
	void VibrationUpdate () {
		// Check if vibration has been disabled
		if ( !isVibrationEnabled ) {
			return;
		}

		// Real time keeps the pace independent of time scale. A call covering 0.02 s gives each
		// player floor(0.02 / 0.0075) = 2 steps and keeps the 0.005 s remainder for the next call.
		updateAccum += Time.realtimeSinceStartup - lastUpdateTime;
		lastUpdateTime = Time.realtimeSinceStartup;
		if ( updateAccum >= m_vibrationInterval ) {
			for ( int i = 0; i < displacement.Length; ++i ) {
				if ( sensors[i] != null ) {
					if ( updated[i] ) {
						sensors[i].SetExternalVibration( displacement[i] );
					}
					
					// Update code below is not time adjusted
					sensors[i].Vibrate( Mathf.FloorToInt( updateAccum / m_vibrationInterval ) );
				}
			}
			updateAccum = Mathf.Max( 0f, updateAccum % m_vibrationInterval );
		}
	}

	void LateUpdate () {
		for ( int i = displacement.Length, j = 0; j < i; ++j ) {
			updated[j] = false;
		}
	}

	void ClearDisplacement () {
		for ( int i = displacement.Length, j = 0; j < i; ++j ) {
			displacement[j] = Vector3.zero;
		}
	}

	public void RegisterVibratableSensor ( int playerNum, VibrationPlayer p ) {
		Debug.Log( "Vibratable Sensor is " + ( p == null ? "null" : "not null" ) + " at index " + playerNum );
		Debug.Log( "Sensor count: " + sensors.Length );
		if ( playerNum < sensors.Length ) {
			sensors [playerNum] = p;
		}
		if ( displacement.Length < 2 ) {
			displacement = new Vector3[] { Vector3.zero, Vector3.zero };
		}
		displacement [playerNum] = Vector3.zero;
	}

	public void RegisterHeroBrain ( int playerNum, HeroBrain b ) {
		brains [playerNum] = b;
	}

	/// <summary>
	/// A player with no registered brain may always vibrate; otherwise the hero must be alive and a
	/// level controller must exist.
	/// </summary>
	public bool CanVibratePlayer ( int playerNum ) {
		HeroBrain b = brains [playerNum];
		return ( b == null ) || (
			( !b.Vitals.IsDead )
			&& ( LevelController.Instance != null )
		);
	}

	/// <summary>
	/// Player 0 gives mask value 1, and player 1 gives 2.
	/// </summary>
	public static VibrationMask PlayerNumToMask ( int i ) {
		float p = Mathf.Pow( 2, i );
		return ( VibrationMask )p;
	}

	public void ApplyShake ( Vector3 shake, VibrationMask mask = VibrationMask.ON ) {
		if ( !isVibrationEnabled ) {
			return;
		}

		int m = ( int )mask;
		if ( m != 0 ) {
			for ( int i = 0; i < sensors.Length; ++i ) {
				int c = Mathf.RoundToInt( Mathf.Pow( 2, i ) );
				if ( ( m & c ) == c && CanVibratePlayer( i ) ) {
					// The first shake after LateUpdate replaces last frame's value; later shakes
					// in the same frame add to it.
					if ( !updated[i] ) {
						displacement[i] = shake;
						updated[i] = true;
					} else {
						displacement[i] += shake;
					}
				}
			}
		}
	}

	public void SetVibrationEnabled ( bool enabled = true ) {
		if ( enabled == isVibrationEnabled ) {
			return;
		}
		OnVibrationEnabled( enabled );
		isVibrationEnabled = enabled;
	}

	public bool VibrationEnabled {
		get { return isVibrationEnabled; }
	}

	private void OnVibrationEnabled ( bool enabled ) {
		if ( enabled ) {
			displacement = new Vector3[2];
			ClearDisplacement();
		} else {
			for ( int i = 0; i < displacement.Length; ++i ) {
				if ( sensors[i] != null ) {
					sensors[i].SetExternalVibration( Vector3.zero );
					sensors[i].SetActiveTimeline( null );
					// One step after clearing hands listeners a sample with no pattern and no
					// shake bonus.
					sensors[i].Vibrate( 1 );
				}
			}
			ClearDisplacement();
		}
	}

	void SetActiveTimeline ( int index, VibrationType type ) {
		int t = ( int )type;
		if ( t >= 12 ) {
			return;
		}
		if ( CanVibratePlayer( index ) ) {
		}
	}

	public void PlayVibration ( VibrationType type, VibrationMask mask = VibrationMask.ON ) {
		if ( !isVibrationEnabled ) {
			return;
		}

		if ( mask == VibrationMask.LAST_ACTIVE ) {
			int i = SingletonResource<InputManager>.Instance.LastActionSensor;
            int PlayerNum = i >= 0 ? SingletonResource<InputManager>.Instance.GetSensor( i ).playerNum : SingletonResource<InputManager>.Instance.GetSensor( 0 ).playerNum;
            // The player number is clamped to 0 or 1 and replayed through a single-player mask, so
            // LAST_ACTIVE reaches exactly one player.
            PlayerNum = Mathf.Min( Mathf.Max( 0, PlayerNum ), 1 );
            PlayVibration( type, PlayerNum );
			return;
		}

		int m = ( int )mask;
		if ( m != 0 ) {
			for ( int i = 0; i < sensors.Length; ++i ) {
				if ( sensors[i] == null ) {
					continue;
				}
				int c = Mathf.RoundToInt( Mathf.Pow( 2, i ) );
				if ( ( m & c ) == c ) {
					SetActiveTimeline( i, type );
				}
			}
		}
	}

	public void PlayVibration ( VibrationType type, int playerId ) {
		PlayVibration( type, PlayerNumToMask( playerId ) );
	}
}
