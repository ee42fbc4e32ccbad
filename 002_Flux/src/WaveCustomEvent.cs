/*
 * Base class for per-wave hooks that receive the spawning controller; by default every hook does
 * nothing and IsValid accepts.
 */
using UnityEngine;

public class WaveCustomEvent : MonoBehaviour 
{
	public virtual void NotifyEventStart(WaveSpawnController controller)
	{

	}
	
	public virtual void NotifyWaveEnd(WaveSpawnController controller)
	{

	}

	public virtual bool IsValid(WaveSpawnController controller)
	{
		return true;
	}
}
