using UnityEngine;

/// <summary>
/// This class is a base, it can be added to a game object along with a ProcOnHitWeapon, on Awake it registers itself with that weapon
/// and is called when the parent weapon Procs through the overridable "OnProc" method.
/// </summary>
public class WeaponProc : MonoBehaviour
{
	/// <summary>
	/// Shown while held and hidden while held but holstered, subject to the rules in Update.
	/// </summary>
	public GameObject[] particleHeldEffects;
	public GameObject[] normalHeldEffects;
	public float procChance = 1f;

	protected ProcOnHitWeapon parentWeapon;

	private int procAttempts = 1;
	private bool wasShowingEffects = false;

	//Calculated C given P for the proc chance
	float cr;

	/// <summary>
	/// Returns the actual proc chance, given the proc attempts and number of attempts.
	/// </summary>
	/// <value>The proc chance.</value>
	public float ProcChance
	{
		get {
			// The chance grows linearly with attempts. With cr 0.1 and 4 attempts it is 0.4; from
			// 10 attempts on it clamps to 1.
			return Mathf.Clamp( cr * procAttempts, 0f, 1f );
		}
	}

	/// <summary>
	/// Gets the number of proc attempts this weapon has made.
	/// </summary>
	/// <value>The proc attempts.</value>
	public int ProcAttempts
	{
		get {
			return procAttempts;
		}
	}

	/// <summary>
	/// The weapon proc controller is used for procs that should disallow other procs from using the weapon, this method is used to
	/// denote a proc attempt. If this proc fails to fire, it is expected that the owner of this proc will reset the proc attempts
	/// or proc attempt will be incremented.
	/// </summary>
	public void IncrementProcAttempts()
	{
		procAttempts++;
	}

	/// <summary>
	/// Clears the proc attempts.
	/// </summary>
	public void ClearProcAttempts()
	{
		// Resets to 1, not 0, so the chance right after a reset is cr rather than zero.
		procAttempts = 1;
	}
	
	public virtual void Awake()
	{
		parentWeapon = GetComponent<ProcOnHitWeapon>();

		if ( parentWeapon != null )
			parentWeapon.RegisterWeaponProc( this );

		// Computed once here; changing procChance after Awake leaves ProcChance unchanged.
		cr = GlobalUtils.GetCFromP( procChance );

		// The int overload of Random.Range excludes the upper bound, so each weapon starts with 1
		// to 9 attempts banked.
		procAttempts = Random.Range( 1, 10 );
	}

	public virtual void Update()
	{
		if ( parentWeapon == null )
			return;
		
		bool weaponHeldNotHolstered =
			parentWeapon.HoldingHero != null && parentWeapon.HoldingHero.IsHoldingWeapon( parentWeapon );

		bool holstered = parentWeapon.HoldingHero != null && parentWeapon.HoldingHero.IsWeaponHolstered;
		
		if ( particleHeldEffects.Length > 0  || normalHeldEffects.Length > 0 )
		{
			bool showEffects = false;
			
			if ( parentWeapon.attackType == Weapon.AttackType.OneHanded )
				showEffects = !weaponHeldNotHolstered || ( weaponHeldNotHolstered && !holstered );
			else
				showEffects = true;
			
			if ( parentWeapon.IsPlanted )
				showEffects = false;
			
			// Effects are toggled only on a change. wasShowingEffects starts false, so effects
			// that start active stay on until they are first shown and then hidden.
			if ( showEffects != wasShowingEffects )
			{
				for ( int i = 0; i < particleHeldEffects.Length; ++i )
				{
					if ( particleHeldEffects[i] == null )
						continue;
					
					// The object is activated before its particles are enabled. Hiding only goes
					// through SetParticlesActive and leaves the object active.
					if ( showEffects && particleHeldEffects[i].activeSelf != true )
						particleHeldEffects[i].SetActive( true );
					
					ParticleUtils.SetParticlesActive( particleHeldEffects[i], showEffects, 2f );
				}
				
				for ( int i = 0; i < normalHeldEffects.Length; ++i )
				{
					if ( normalHeldEffects[i] == null )
						continue;

					normalHeldEffects[i].SetActive( showEffects );
				}
			}
			
			wasShowingEffects = showEffects;
		}
	}

	/// <summary>
	/// This method is called when the parent weapon procs the effect.
	/// </summary>
	/// <param name="weapon">Weapon.</param>
	/// <param name="source">Source.</param>
	/// <param name="target">Target.</param>
	public virtual bool OnProc( Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction )
	{
		return true;
	}
}
