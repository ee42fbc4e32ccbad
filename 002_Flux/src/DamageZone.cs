using UnityEngine;


/// <summary>
/// Hit zone on a character collider; forwards damage to whoever subscribes to OnDamaged, normally
/// the character's brain.
/// </summary>
public class DamageZone : MonoBehaviour
{
	public delegate void DamagedDelegate( GameObject source, DamageData damageData );
	public event DamagedDelegate OnDamaged;
	
	[HideInInspector]
	public Transform source = null;			// source object
    private HeroBrain cachedHeroBrain;
    private bool foundCachedHeroBrain = false;
    private EnemyBrain cachedEnemyBrain;
    private bool foundCachedEnemyBrain = false;
	public bool canGrapple = true;			// flag allowing this hitZone to be grappled (only the central body zone should allow grappling)		
	public bool canDamage = true;			// flag to ignore collisions for brief periods (god mode)
    public HeroBrain CachedHeroBrain
    {
        get
        {
            // The found flag lets a null lookup result be cached too, so a zone without that brain
            // does not search again.
            if (foundCachedHeroBrain)
            {
                return cachedHeroBrain;
            }
            else if (source != null)
            {
                // Write back the value and return (in case it's null)
                cachedHeroBrain = source.GetComponent<HeroBrain>();
                foundCachedHeroBrain = true;
                return cachedHeroBrain;
            }
            
            // With no source nothing is cached, so a source assigned later is still picked up.
            return null;
        }
    }
    
    public EnemyBrain CachedEnemyBrain
    {
        get
        {
            if (foundCachedEnemyBrain)
            {
                return cachedEnemyBrain;
            }
            else if (source != null)
            {
                // Write back the value and return (in case it's null)
                cachedEnemyBrain = source.GetComponent<EnemyBrain>();
                foundCachedEnemyBrain = true;
                return cachedEnemyBrain;
            }
            
            return null;
        }
    }
    
    //////////////////////////////////////////////////////////////////////////////
	//
	//sends the OnDamaged event down the animation pipeline
	public void NotifyDamage( GameObject source, DamageData damageData, bool forceDamage = false )
	{
		// forceDamage bypasses canDamage only; a disabled zone or one with no listeners drops the
		// hit.
		if ( enabled && ( ( canDamage || forceDamage ) && OnDamaged != null ))
			OnDamaged( source, damageData );
	}

}
