/*
 * Holds a character's health, rage and lives and raises events when they change. Health is clamped
 * to between 0 and maxHealth and reports the new value and delta, then OnKilled if it reached
 * zero. Rage is clamped to between 0 and maxRage and fires OnRageFilled on reaching the cap.
 */
using UnityEngine;

public class Vitals : MonoBehaviour
{
	public bool canDamage = true;
	public float maxHealth = 100f;
	public float maxRage = 100f;
	public bool canChangeRage = true;

	public event System.Action<Vitals, float, float> OnHealthChanged;

	public event System.Action<Vitals> OnKilled;

	public event System.Action<Vitals> OnRageFilled;

	public event System.Action<Vitals> OnLivesChanged;

	public event System.Action<Vitals> OnDazed;

	private float _health;
	private float _lastDamageTime;
	private float _rage;
	private int _lives = 1;

	void Awake()
	{
		_health = maxHealth;
	}

	public float Health
	{
		get
		{
			return _health;
		}
		set
		{
			if(_health != value)
			{
				// Only reductions are blocked when damage is off or the character is dead. A heal
				// still applies, so setting 50 at 0 health revives the character.
				if(value <= _health && (!canDamage || IsDead)) return;

				float newHealth = Mathf.Clamp(value, 0, maxHealth);
				// The delta is taken after clamping, so at 80 of 100, setting 130 stores 100 and
				// reports +20.
				float deltaHealth = newHealth - _health;
				if(newHealth < _health)
				{
					_lastDamageTime = Time.time;
				}
				_health = newHealth;

				if(OnHealthChanged != null)
				{
					OnHealthChanged(this, _health, deltaHealth);
				}

				// Fires on the write that brings health to 0; later reductions are blocked while
				// dead.
				if(IsDead && OnKilled != null)
				{
					OnKilled(this);
				}
			}
		}
	}

	public bool IsDead
	{
		get
		{
			return Health <= 0;
		}
	}

	public float TimeSinceLastDamage
	{
		get
		{
			return Time.time - _lastDamageTime;
		}
	}
	
	public float Rage
	{
		get
		{
			return _rage;
		}
		set
		{
			if(_rage != value)
			{
				if(!canChangeRage) return;

				float newRage = Mathf.Clamp(value, 0, maxRage);
				_rage = newRage;

				// This fires on every differing write that clamps to the cap, so setting 120 while
				// rage is already at 100 fires again.
				if(_rage >= maxRage)
				{
					if(OnRageFilled != null)
					{
						OnRageFilled(this);
					}
				}
			}
		}
	}

	public bool IsRageFilled
	{
		get
		{
			return _rage >= maxRage;
		}
	}

	public int Lives
	{
		get
		{
			return _lives;
		}
		set
		{
			if(value != _lives)
			{
				// Lives are not clamped, and any differing value notifies listeners.
				_lives = value;
				if(OnLivesChanged != null)
				{
					OnLivesChanged(this);
				}
			}
		}
	}
}
