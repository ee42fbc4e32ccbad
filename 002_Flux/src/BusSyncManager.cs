/*
 * Copies MasterAudio bus volumes onto each paired AudioMixer's "Volume" parameter, mapping a 0–1
 * bus volume linearly to decibels as volume × volumeRange + volumeOffset. Start looks up the buses
 * by name. Update refreshes at most once per updateRate seconds when limiting is on.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.Audio;

public class BusSyncManager : MonoBehaviour 
{
	[System.Serializable]
	public class BusSync
	{
		public string busName;
		public AudioMixer mixer;
		[System.NonSerialized]
		public GroupBus bus;
	}

	public BusSync[] syncs;

	private float updateTime = 0.0f;
	/// <summary>
	/// With the defaults, bus volume 1 maps to 0 dB and 0.5 maps to -40 dB; a volume of zero or
	/// below is pinned to -80.
	/// </summary>
	public float volumeRange = 80.0f;
	public float volumeOffset = -80.0f;
	public bool limitUpdateRate = true;
	/// <summary>
	/// About fifteen refreshes a second.
	/// </summary>
	public float updateRate = 0.0666f;
	// Use this for initialization
	private void Start () 
	{
		for(int i = 0; i < syncs.Length; ++i)
		{
			syncs[i].bus = MasterAudio.GrabBusByName(syncs[i].busName);
			if(syncs[i].bus.volume <= 0.0f)
			{
				syncs[i].mixer.SetFloat("Volume", -80.0f);
			}
			else
			{
				syncs[i].mixer.SetFloat("Volume", syncs[i].bus.volume * volumeRange + volumeOffset);
			}
		}
	}

	private void Update()
	{
		if(limitUpdateRate)
		{
			updateTime += Time.deltaTime;
			if(updateTime >= updateRate)
			{
				updateTime = 0.0f;
			}
			else
			{
				return;
			}
		}
		for(int i = 0; i < syncs.Length; ++i)
		{
			if(syncs[i].bus.volume <= 0.0f)
			{
				syncs[i].mixer.SetFloat("Volume", -80.0f);
			}
			else
			{
				syncs[i].mixer.SetFloat("Volume", syncs[i].bus.volume * volumeRange + volumeOffset);
			}
		}
	}
}
