/*
 * Kills or heavily damages characters that enter this trigger, then routes heroes to a respawn or
 * to the level's death handling. Awake fills one shared damage record, and each entry only changes
 * its push direction. A hero either dies at once with body and controls disabled, or takes the
 * damage hit; enemies are either destroyed or hit the same way. A hero with more than one life
 * comes back at the respawn point after the delay; otherwise the level controller is told after
 * two seconds.
 */
using UnityEngine;
using System.Collections;

public class DeathZone : MonoBehaviour 
{
	public Transform	playerRespawnPoint;
	public float		playerRespawnDelay = 2f;
	public bool			killInstantly = true;
	
	/// <summary>
	/// One instance reused for every entry, so values set in Awake carry across all hits.
	/// </summary>
	DamageData killZoneDamage = new DamageData();	// used in this class instead of creating new ones
	
	private void Awake()
	{
		killZoneDamage.goreSlotMask = 0;
		killZoneDamage.hitStopDuration = 0f;
		killZoneDamage.isAirborne = false;
		killZoneDamage.knockdownSpeed = 1f;
		killZoneDamage.knockup = 2.5f;
		killZoneDamage.shake = false;
		killZoneDamage.stunTime = 0;
		killZoneDamage.baseDamage = 1000;
		
		killZoneDamage.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
		killZoneDamage.SetDamageEffectFlag(DamageEffectFlags.HitDestructible, false);
	}
	
	//////////////////////////////////////////////////////////////////////////////
	//
	//called when anything enters this trigger
	public void OnTriggerEnter( Collider collider )
	{
		DamageZone damageZone = collider.GetComponent<DamageZone>();
		if ( damageZone != null && damageZone.source != null
			&& damageZone.source.GetComponent<Vitals>() != null && damageZone.source.GetComponent<Vitals>().IsDead == false )
		{
			// Pushes away from the zone's centre: a source at x 3 with the zone at x 1 gets +4.5
			// along x. Equal x gets -4.5.
			killZoneDamage.force = ( damageZone.source.position.x > transform.position.x ? 4.5f * Vector3.right : -4.5f * Vector3.right );
			HeroBrain heroBrain = damageZone.source.GetComponent<HeroBrain>();
			if ( heroBrain != null )
			{
				if (killInstantly)
				{
					heroBrain.NotifyDead();
					
					heroBrain.characterController.Stun (playerRespawnDelay);
					heroBrain.characterInput.Stun (playerRespawnDelay);
					heroBrain.animatedObject.gameObject.SetActive( false );
					heroBrain.enabled = false;		// don't let the animations restart
				}
				else
				{
					// Only RespawnPlayer sets this back to true.
					heroBrain.canRespawn = false;	// don't let the normal respawn logic happen
					damageZone.NotifyDamage( gameObject, killZoneDamage );		// use the entering object as the source
				}
				if(heroBrain.GetComponent<Vitals>().Lives > 1)
				{
					StartCoroutine( RespawnPlayer( heroBrain ) );
				}
				else
				{
					StartCoroutine( LevelController.Instance.DelayedPlayerDied(2f, heroBrain) );
				}
			}
			else
			{
				EnemyBrain enemyBrain = damageZone.source.GetComponent<EnemyBrain>();
				if ( enemyBrain != null )
				{
					if (killInstantly)
					{
						Destroy (damageZone.source.gameObject);
					}
					else
					{
						damageZone.NotifyDamage( gameObject, killZoneDamage );		// use the entering object as the source
					}
				}
			}
		}
	}
	
	private IEnumerator RespawnPlayer( HeroBrain brain )
	{
		yield return new WaitForSeconds(playerRespawnDelay);
		brain.animatedObject.gameObject.SetActive( true );
		brain.enabled = true;		
		// playerRespawnPoint must be assigned in the Inspector before this runs.
		brain.transform.position = playerRespawnPoint.position;
		brain.canRespawn = true;
		
		StartCoroutine( LevelController.Instance.DelayedPlayerDied(0f, brain) );
	}
}
