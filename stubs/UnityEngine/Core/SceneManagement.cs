// Stand-in for Unity's SceneManagement: scenes are empty; loading one destroys what is not DontDestroyOnLoad (nor a prefab asset) and raises sceneLoaded.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		internal string m_Name;

		public string name { get { return m_Name; } }
	}

	public static class SceneManager
	{
		const string FirstScene = "Startup";
		static Scene active = MakeScene(FirstScene);

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		static Scene MakeScene(string name)
		{
			return new Scene { m_Name = name };
		}

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		/// The load happens at the start of the next frame, or later while allowSceneActivation is false.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.onFinish = () => Load(sceneName, mode);
			PlayerLoop.AddPending(op);
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			Scene scene = MakeScene(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in Runtime.LiveGameObjects())
					if ((object)go.transform.parentInternal == null && !go.dontDestroyOnLoad && !AssetFiles.IsPrefab(go))
						Runtime.DestroyNow(go, true);
				active = scene;
				Time.m_LevelLoadTime = Time.time;
			}
			Debug.Log("Loaded scene " + sceneName);
			if (sceneLoaded != null)
				sceneLoaded(scene, mode);
		}

		internal static void ResetState()
		{
			active = MakeScene(FirstScene);
			sceneLoaded = null;
		}
	}
}
