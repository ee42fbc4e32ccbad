// The start: does the Unity player's part (see README): the first scene with Startup (and the prefab it loads), frames until the menu scene, then typed console lines.
using System;
using System.IO;
using LunarPlugin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Program
{
	// Startup takes some 10 s of game time; this is a simulated minute at 60 frames a second.
	const int MaxStartupFrames = 60 * 60;

	public static int Main(string[] args)
	{
		if (!StartGame(Path.Combine(Path.GetTempPath(), "UnityStandIn", "Host")))
			Console.WriteLine("Startup did not reach the menu scene.");
		string line;
		while ((line = Console.In.ReadLine()) != null)
			Console.Write(RunCommand(line));
		return 0;
	}

	/// Sets the paths, builds the first scene (Startup and the Image and Text objects its fields name,
	/// and the CutsceneManager_Data and RewiredInputManager prefabs it loads) and runs frames until Startup has let the menu
	/// scene activate. dataPath stays the stand-in's <repo>/Assets; the saves go to persistentDataPath.
	public static bool StartGame(string persistentDataPath)
	{
		Application.persistentDataPath = persistentDataPath;
		AddCutsceneManagerPrefab();
		AddRewiredPrefab();
		GameObject scene = new GameObject("Startup");
		Startup startup = scene.AddComponent<Startup>();
		startup.fader = Child<Image>(scene, "Fader");
		startup.statusText = Child<Text>(scene, "StatusText");
		startup.buildInfoText = Child<Text>(scene, "BuildInfoText");
		startup.startInfoText = Child<Text>(scene, "StartInfoText");
		return PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalVariables.menuScene, MaxStartupFrames);
	}

	/// Runs one typed line through the console on the next frame; returns what it printed.
	public static string RunCommand(string line)
	{
		PlayerLoop.Step();
		StringWriter output = new StringWriter();
		Lunar.Output = output;
		try
		{
			Lunar.Execute(line);
		}
		finally
		{
			Lunar.Output = null;
		}
		return output.ToString();
	}

	/// Resources/CutsceneManager_Data with what Startup's path looks up: the fade image, the skip
	/// message, the canvas and the audio listener (no video players: the videos are not there).
	static void AddCutsceneManagerPrefab()
	{
		GameObject prefab = new GameObject("CutsceneManager_Data");
		prefab.SetActive(false);
		CutsceneManager cutscenes = prefab.AddComponent<CutsceneManager>();
		cutscenes.parentCanvas = prefab.AddComponent<Canvas>();
		cutscenes.listener = prefab.AddComponent<AudioListener>();
		cutscenes.fadeImage = Child<Image>(prefab, "Fade");
		cutscenes.skipMessage = Child<CanvasGroup>(prefab, "SkipMessage");
		AssetFiles.AddPrefab("CutsceneManager_Data", prefab);
	}

	/// Resources/RewiredInputManager: the input plug-in's manager object, which Startup and InputManager instantiate.
	static void AddRewiredPrefab()
	{
		GameObject prefab = new GameObject("RewiredInputManager");
		prefab.SetActive(false);
		prefab.AddComponent<Rewired.InputManager>();
		AssetFiles.AddPrefab("RewiredInputManager", prefab);
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}
}
