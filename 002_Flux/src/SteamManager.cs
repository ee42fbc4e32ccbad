using UnityEngine;
using Steamworks;

/// <summary>
/// Starts the Steam client on first use and keeps it for the whole run: the object survives scene
/// loads, delivers Steam's callbacks every frame and shuts the client down when it goes.
/// Initialized is false when the client could not be started.
/// </summary>
public class SteamManager : Singleton<SteamManager>
{
	private bool initialized;

	public static bool Initialized
	{
		get { return Exists && Instance.initialized; }
	}

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		initialized = SteamAPI.Init();
		if (!initialized)
		{
			Debug.LogError("[Steamworks] SteamAPI.Init() failed.");
		}
	}

	private void Update()
	{
		if (initialized)
		{
			SteamAPI.RunCallbacks();
		}
	}

	private void OnApplicationQuit()
	{
		if (initialized)
		{
			initialized = false;
			SteamAPI.Shutdown();
		}
	}
}
