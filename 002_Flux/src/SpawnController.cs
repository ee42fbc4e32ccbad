/*
 * Base class for wave spawners: it holds the current wave number, a multiplier-scaled wave, and
 * start and end events that subclasses raise through the Notify methods.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SpawnController : MonoBehaviour
{
	protected int currentWave = 0;
	public int CurrentWave
	{
		get {return currentWave;}
	}

	public float waveMultiplier = 1.0f;
	public int ModifiedWave
	{
		get
		{
			// For example, a multiplier of 1.25 at wave 3 gives 3.75, which rounds to 4.
			return Mathf.RoundToInt(waveMultiplier * currentWave);
		}
	}

	public event System.Action<int> OnWaveStart;
	public virtual void ForceWaveEnd()
	{

	}
	
	protected virtual void NotifyWaveStart()
	{
		if(OnWaveStart != null)
			OnWaveStart(currentWave);
	}

	public event System.Action<int> OnWaveEnd;
	protected virtual void NotifyWaveEnd()
	{
		if(OnWaveEnd != null)
			OnWaveEnd(currentWave);
	}
}
