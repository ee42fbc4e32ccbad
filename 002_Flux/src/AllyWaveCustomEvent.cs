/*
 * Keeps a set number of friendly characters alive for one wave. NotifyEventStart spawns nothing
 * itself: it builds a new GameObject holding a fresh copy of this component with the settings and
 * the controller, and that copy does the work. The copy's Start coroutine hooks the wave-end
 * event, waits, and spawns the first allies. Update then drops dead or destroyed allies and
 * refills the count after 4 seconds of world time. When the wave ends, the copy destroys itself,
 * and OnDestroy unhooks the handler and destroys every ally still tracked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllyWaveCustomEvent : WaveCustomEvent {
	public readonly string[] PrefabNames = { 
		"Characters/FriendlyCharacter-TribesmanHammer",
	};

	public int allyCount = 1;
	public float healthFactor = 1f;
	public float firstSpawnDelay = 1f;
	[HideInInspector]
	public WaveSpawnController parentController;

	private bool hasFirstSpawned = false;
	private List<EnemyBrain> spawned = new List<EnemyBrain>();
	/// <summary>
	/// Counts down in world time while allies are missing. It is reset to 4 seconds after each
	/// refill and whenever the count is full, so a loss always waits the full 4 seconds before
	/// replacements appear.
	/// </summary>
	private float respawnDelay = 0f;

	public override void NotifyEventStart ( WaveSpawnController controller ) {
		GameObject instance = new GameObject( "AllyWaveCustomEvent" );
		AllyWaveCustomEvent container = instance.AddComponent<AllyWaveCustomEvent>();
		container.allyCount = allyCount;
		container.healthFactor = healthFactor;
		container.firstSpawnDelay = firstSpawnDelay;
		container.parentController = controller;
	}

	public override bool IsValid ( WaveSpawnController controller ) {
		return true;
	}

	IEnumerator Start () {
		// Without a controller set by NotifyEventStart, nothing spawns and no wave-end handler is
		// hooked.
		if ( parentController == null )
			yield break;
		parentController.OnWaveEnd += OnWaveEnd;
		if ( firstSpawnDelay > 0f ) {
			yield return new WaitForSeconds( firstSpawnDelay );
		}
		for ( int i = 0; i < allyCount; ++i ) {
			GameObject prefab = (GameObject)Resources.Load( PrefabNames[ Random.Range( 0, PrefabNames.Length - 1 ) ] );
			
			// spawn a friendly which likes to hang out with the player
			var friend = parentController.Spawn( prefab, true, false );
			Debug.Log( "Spawned ally: " + friend.name );
			
			// shortcut to the AI component
			var fEnemyBrain = friend.GetComponent<EnemyBrain>();
			spawned.Add( fEnemyBrain );

			// maybe have them run onscreen
			if ( Random.value < parentController.leapOnScreenChance && !string.IsNullOrEmpty( fEnemyBrain.leapAnimName ) ) {
				fEnemyBrain.LeapOnScreen( Random.Range( 10f, 16f ), 2f, Random.Range( -1.5f, -2.5f ) );
			}
		}
		// Set only after the first batch, so Update cannot start refilling while Start is still
		// waiting out firstSpawnDelay.
		hasFirstSpawned = true;
	}

	void Update () {
		// remove destroyed enemies from the list
		for ( int i = 0; i < spawned.Count; ) {
			if ( spawned[i] == null || spawned[i].Vitals.IsDead ) {
				spawned.RemoveAt( i );
			} else {
				++i;
			}
		}

		// spawn if under the allyCount and delay is up
		if ( hasFirstSpawned && spawned.Count < allyCount ) {
			respawnDelay -= TimeUtils.GetDeltaTime( TimeScaleType.World );
			if ( respawnDelay <= 0f ) {
				for ( int i = spawned.Count; i < allyCount; ++i ) {
					GameObject prefab = (GameObject)Resources.Load( PrefabNames[ Random.Range( 0, PrefabNames.Length - 1 ) ] );
					
					// spawn a friendly which likes to hang out with the player
					var friend = parentController.Spawn( prefab, true, false );
					Debug.Log( "Spawned ally: " + friend.name );
					
					// shortcut to the AI component
					var fEnemyBrain = friend.GetComponent<EnemyBrain>();
					// Respawned allies get their maximum health scaled and never below 1: 40 with
					// healthFactor 0.5 gives 20, and healthFactor 0 gives 1.
					fEnemyBrain.Vitals.maxHealth = Mathf.Max( 1f, fEnemyBrain.Vitals.maxHealth * healthFactor );
					spawned.Add( fEnemyBrain );
					
					// maybe have them run onscreen
					if ( Random.value < parentController.leapOnScreenChance && !string.IsNullOrEmpty( fEnemyBrain.leapAnimName ) ) {
						fEnemyBrain.LeapOnScreen( Random.Range( 10f, 16f ), 2f, Random.Range( -1.5f, -2.5f ) );
					}
				}
				respawnDelay = 4f;
			}
		} else {
			respawnDelay = 4f;
		}
	}
	
	void OnDestroy () {
		if ( parentController != null )
			parentController.OnWaveEnd -= OnWaveEnd;
		for ( int i = 0; i < spawned.Count; ++i ) {
			if ( spawned[i] != null ) {
				Destroy( spawned[i].gameObject );
			}
		}
		spawned.Clear();
	}

	protected void OnWaveEnd(int waveNum) {
		// Destroying this object runs OnDestroy, which also removes the allies it spawned.
		Destroy( gameObject );
	}
}
