using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Game.Tests.JobsPlay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace Game.Tests.JobsMenus
{
	// Builds what the menu scenes and prefabs would hold: a component whose serialized references
	// point at fresh child objects (empty arrays and lists, as the editor serializes them), added
	// while its object is inactive so that Awake sees the references, as in a loaded scene.
	static class MenuScene
	{
		/// Boots the game (the Host's start) into the menu scene with saves in a fresh folder, and
		/// gives the scene its EventSystem.
		public static string Boot()
		{
			string saves = SceneBuilder.FreshDataPath();
			Assert(Program.StartGame(saves), "the game did not reach the menu scene");
			if (EventSystem.current == null)
				new GameObject("EventSystem").AddComponent<EventSystem>();
			new GameObject("MainMenuSoundManager").AddComponent<MainMenuSoundManager>();
			Prefab<LoadingScreen>("LoadingScreen_Data");
			Prefab<ModelessPopup>("ModelessPopup_Data");
			Prefab<MessagePopup>("MessagePopup_Data");
			TransitionEffectData();
			UnlockManager.Instance.Init(UserProfilesManager.Instance.GetProfile(0));
			// What the manifest prefab (Res/LevelManifest_Data) holds: a main chain of three levels and two arenas.
			List<LevelManifest.LevelInfo> levels = new List<LevelManifest.LevelInfo> { Level("Level 1", "Level 2", ""), Level("Level 2", "Level 3", "level_2"), Level("Level 3", string.Empty, "level_3") };
			List<LevelManifest.ArenaInfo> arenas = new List<LevelManifest.ArenaInfo>
			{
				new LevelManifest.ArenaInfo { arenaName = "Arena 1", sceneName = "Arena1", introVideos = new string[0], outroVideos = new string[0] },
				new LevelManifest.ArenaInfo { arenaName = "Arena 2", sceneName = "Arena2", introVideos = new string[0], outroVideos = new string[0], unlockId = "level_2" },
			};
			typeof(LevelManifest).GetField("levelList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, levels);
			typeof(LevelManifest).GetField("arenaList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, arenas);
			return saves;
		}

		// Level 2 unlocks with "level_2" (level 1 complete); "level_3" (level 2 complete) stays locked.
		static LevelManifest.LevelInfo Level(string name, string next, string unlockId)
		{
			return new LevelManifest.LevelInfo { levelName = name, sceneName = name.Replace(" ", ""), introVideos = new string[0], outroVideos = new string[0], parTime = 120, linkedNextLevelName = next, unlockId = unlockId, description = string.Empty, loadingImage = string.Empty, loadingAssetPack = string.Empty };
		}

		public static void Clear(string saves)
		{
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			GlobalVariables.forceCampaignProgress = -1;
			GlobalVariables.menuScene = "MainMenuUGUI";
			GlobalVariables.friendlyFire = FriendlyFireOption.Off;
			UnlockManager.Instance.ClearUnlockOverrides();
		}

		static void Assert(bool ok, string what)
		{
			if (!ok)
				throw new Exception(what);
		}

		public static T Add<T>(string name, Action<T> setup = null, Transform parent = null) where T : MonoBehaviour
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.SetActive(false);
			T c = go.AddComponent<T>();
			Fill(c, 3);
			if (setup != null)
				setup(c);
			go.SetActive(true);
			return c;
		}

		/// A prefab (inactive, kept across scenes) that the game finds by Resources.Load(path).
		public static T Prefab<T>(string path, Action<T> setup = null) where T : MonoBehaviour
		{
			GameObject go = new GameObject(path);
			go.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(go);
			T c = go.AddComponent<T>();
			Fill(c, 3);
			if (setup != null)
				setup(c);
			AssetFiles.AddPrefab(path, go);
			return c;
		}

		/// The menus' blur and tint transition settings (Resources/TransitionEffectData): half a second.
		static void TransitionEffectData()
		{
			Prefab<TransitionEffectData>("TransitionEffectData", t =>
			{
				t.duration = 0.5f;
				t.thresholdCurve = t.thresholdRangeCurve = t.desaturationCurve = t.blurCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
				t.fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			});
		}

		static void Fill(Component c, int depth)
		{
			Fill(c, c, typeof(MonoBehaviour), depth);
		}

		// The fields of target (a component, or a serialized plain class it holds), with new
		// objects put under host.
		static void Fill(object target, Component host, Type stop, int depth)
		{
			for (Type t = target.GetType(); t != null && t != stop; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
						continue;
					object v = f.GetValue(target);
					Type ft = f.FieldType;
					if (v != null && !(v is UnityEngine.Object && (UnityEngine.Object)v == null))
						continue;
					if (ft.IsArray)
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(target, Activator.CreateInstance(ft));
					else if (ft == typeof(string))
						f.SetValue(target, string.Empty);
					else if (depth > 0 && ft == typeof(GameObject))
						f.SetValue(target, Child(host, f.Name).gameObject);
					else if (depth > 0 && (ft == typeof(Transform) || ft == typeof(RectTransform)))
						f.SetValue(target, Child(host, f.Name));
					else if (depth > 0 && typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !typeof(MonoBehaviour).IsAssignableFrom(ft))
						f.SetValue(target, Child(host, f.Name).gameObject.AddComponent(ft));
					else if (depth > 1 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && !IsSingleton(ft) && !typeof(UIState).IsAssignableFrom(ft))
					{
						Transform child = Child(host, f.Name);
						// A reveal works on the graphic it sits on.
						if (ft == typeof(ScreenAlphaReveal))
							child.gameObject.AddComponent<UnityEngine.UI.Image>();
						Component added = child.gameObject.AddComponent(ft);
						if (ft.Assembly != typeof(GameObject).Assembly)
							Fill(added, depth - 1);
						f.SetValue(target, added);
					}
					else if (depth > 1 && ft.IsClass && ft.IsSerializable && ft.Assembly == typeof(MenuManager).Assembly && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object inner = Activator.CreateInstance(ft);
						Fill(inner, Child(host, f.Name), typeof(object), depth - 1);
						f.SetValue(target, inner);
					}
				}
			}
		}

		static bool IsSingleton(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.IsGenericType)
					return true;
			return false;
		}

		static Transform Child(Component parent, string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.transform;
		}
	}
}
