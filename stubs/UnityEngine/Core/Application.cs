// Stand-in for Unity's Application: the paths (Assets folder of the checkout, a temp persistent folder), platform and Quit.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13,
		WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, Switch = 32
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string m_DataPath, m_PersistentDataPath;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always WindowsPlayer in this stub, whatever system runs it; Unity reports the platform
		/// actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		/// <summary>
		/// Settable in this stub, unlike Unity, where systemLanguage is read-only.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		/// <repo>/Assets: the folder holding Game.sln is found by walking up from the working folder. Settable.
		public static string dataPath
		{
			get
			{
				if (m_DataPath == null)
					m_DataPath = FindDataPath();
				return m_DataPath;
			}
			set { m_DataPath = value; }
		}

		/// A folder under the system temp folder unless set.
		public static string persistentDataPath
		{
			get
			{
				if (m_PersistentDataPath == null)
					m_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
				Directory.CreateDirectory(m_PersistentDataPath);
				return m_PersistentDataPath;
			}
			set { m_PersistentDataPath = value; }
		}

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		static string FindDataPath()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "Game.sln")))
						return Path.Combine(d.FullName, "Assets");
			return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		}

		internal static void ResetPaths()
		{
			m_DataPath = null;
			m_PersistentDataPath = null;
			systemLanguage = SystemLanguage.English;
		}

		public static void Quit()
		{
			if (PlayerLoop.QuitRequested)
				return;
			PlayerLoop.QuitRequested = true;
			Runtime.SendToAll("OnApplicationQuit");
		}

		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(name);
		}

		/// <summary>
		/// Writes no file in this stub, unlike Unity, which saves a screenshot.
		/// </summary>
		public static void CaptureScreenshot(string filename)
		{
		}
	}
}
