using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.JobsPlay
{
	// Builds what a level scene would hold: a component whose serialized references point at
	// fresh child objects (empty arrays and lists, as the editor serializes them), added while its
	// object is inactive so that Awake sees the references, as in a loaded scene.
	static class SceneBuilder
	{
		public static T Add<T>(string name, Action<T> setup = null) where T : MonoBehaviour
		{
			T c = Prefab<T>(name, setup);
			c.gameObject.SetActive(true);
			return c;
		}

		// The same, left inactive: what a Resources or bundle "<Type>_Data" prefab would hold.
		public static T Prefab<T>(string name, Action<T> setup = null) where T : MonoBehaviour
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			T c = go.AddComponent<T>();
			Fill(c, 3);
			if (setup != null)
				setup(c);
			return c;
		}

		static void Fill(Component c, int depth)
		{
			Fill(c, c.transform, depth);
		}

		// The same for a [Serializable] class held by a component (its objects go under parent).
		public static T Fill<T>(T target, Component parent) where T : class
		{
			Fill(target, parent.transform, 3);
			return target;
		}

		static void Fill(object c, Transform parent, int depth)
		{
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
						continue;
					object v = f.GetValue(c);
					Type ft = f.FieldType;
					if (v != null && !(v is UnityEngine.Object && (UnityEngine.Object)v == null))
						continue;
					if (ft.IsAbstract && typeof(Component).IsAssignableFrom(ft))
						ft = Concrete(ft);
					if (ft == null)
						continue;
					if (ft.IsArray)
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(c, Activator.CreateInstance(ft));
					else if (ft == typeof(string))
						f.SetValue(c, string.Empty);
					else if (depth > 0 && ft == typeof(GameObject))
						f.SetValue(c, Child(parent, f.Name).gameObject);
					else if (depth > 0 && ft == typeof(Transform))
						f.SetValue(c, Child(parent, f.Name));
					else if (depth > 0 && typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !typeof(MonoBehaviour).IsAssignableFrom(ft))
						f.SetValue(c, Child(parent, f.Name).gameObject.AddComponent(ft));
					else if (depth > 1 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && !IsSingleton(ft))
					{
						Transform child = Child(parent, f.Name);
						// A material modifier (a reveal effect) sits on the Image it modifies.
						if (typeof(IMaterialModifier).IsAssignableFrom(ft))
							child.gameObject.AddComponent<Image>();
						Component added = child.gameObject.AddComponent(ft);
						Fill(added, depth - 1);
						f.SetValue(c, added);
					}
				}
			}
		}

		// A Graphic field holds an Image in the scene, and so on: the first concrete subclass.
		static Type Concrete(Type t)
		{
			foreach (Type s in t.Assembly.GetTypes())
				if (!s.IsAbstract && !s.IsGenericTypeDefinition && t.IsAssignableFrom(s))
					return s;
			return null;
		}

		static bool IsSingleton(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.IsGenericType)
					return true;
			return false;
		}

		static Transform Child(Transform parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.transform;
		}

		// The level manifest's lists, as Res/LevelManifest_Data holds them.
		public static void Manifest(List<LevelManifest.LevelInfo> levels, List<LevelManifest.ArenaInfo> arenas)
		{
			typeof(LevelManifest).GetField("levelList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, levels);
			typeof(LevelManifest).GetField("arenaList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, arenas);
		}

		// What SpawnPlayer leaves once a hero prefab is in: the hero in its slot, marked active. No
		// hero prefab exists here, so the hero is a bare HeroBrain, kept inactive (no Awake).
		public static HeroBrain Hero(LevelController level, int slot, PlayerCharacter character)
		{
			level.AddPlayer(slot, character);
			GameObject go = new GameObject("PlayerCharacter-" + character);
			go.SetActive(false);
			HeroBrain hero = go.AddComponent<HeroBrain>();
			hero.playerCharacterType = character;
			hero.userProfile = UserProfilesManager.Instance.GetProfile(0);
			level.players[slot] = hero;
			((bool[])typeof(LevelController).GetField("playersActive", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(level))[slot] = true;
			return hero;
		}

		// A level scene after load: the HUD with both player HUDs, the cameras, the prefabs the
		// level's Start instantiates (loading screen, score screen, preload manager, tablet popup,
		// pause menu, wave message), and the LevelController, whose Start runs its preloads until
		// the LevelMessage one (no Res/LevelMessage_Data). GlobalVariables.gameSession and
		// CurrentLevelInfo are set by the caller, as the map or character select sets them.
		public static LevelController StartLevel(string scene, bool isArena, Action<ScoreScreenUI> scoreScreen = null)
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
			UnityEngine.StandIn.PlayerLoop.Step();
			Add<HUDController>("HUD", h =>
			{
				h.playerHUDs = new[] { Prefab<PlayerHUDController>("Player1HUD", PlayerHUD), Prefab<PlayerHUDController>("Player2HUD", PlayerHUD) };
				h.hitStreakCounter = new[] { Prefab<HitStreakCounter>("Player1HitStreak"), Prefab<HitStreakCounter>("Player2HitStreak") };
			});
			LoadingScreen.GetInstanceFromPrefab(Prefab<LoadingScreen>("LoadingScreen_Data").gameObject).gameObject.SetActive(true);
			ScoreScreenUI.GetInstanceFromPrefab(Prefab<ScoreScreenUI>("ScoreScreenUI_Data", scoreScreen).gameObject).gameObject.SetActive(false);
			PreloadManager.GetInstanceFromPrefab(Prefab<PreloadManager>("PreloadManager_Data").gameObject);
			TabletPopup.GetInstanceFromPrefab(Prefab<TabletPopup>("TabletPopup_Data").gameObject);
			PauseMenu.GetInstanceFromPrefab(PauseMenuPrefab().gameObject);
			if (isArena)
				WaveCompleteMessage.GetInstanceFromPrefab(Prefab<WaveCompleteMessage>("WaveCompleteMessage_Data").gameObject);
			Add<CameraSystem>("CameraSystem", c =>
			{
				c.environmentCamera.gameObject.AddComponent<Camera>();
				c.obliqueCamera.gameObject.AddComponent<Camera>();
				c.foregroundCamera.gameObject.AddComponent<Camera>();
			});
			LevelController level = Add<LevelController>("LevelController", c => { c.gameScene = scene; c.isArena = isArena; });
			UnityEngine.StandIn.PlayerLoop.RunFrames(60);
			// Skeletons build and advance as they do once the level has loaded (a map or character
			// select screen before it holds them back).
			Spine.Unity.SkeletonRenderer.waitForResetSignal = false;
			Spine.Unity.SkeletonRenderer.updatesEnabled = true;
			return level;
		}

		// A player's HUD fades its continue prompt in (hidden until then) through the prompt's
		// CanvasGroup; its hero is the one the level hands it.
		static void PlayerHUD(PlayerHUDController hud)
		{
			hud.continuePrompt.SetActive(false);
			hud.continuePrompt.AddComponent<CanvasGroup>();
			UnityEngine.Object.DestroyImmediate(hud.brain.gameObject);
		}

		// Level 1 of a story or arcade campaign as the map starts it.
		public static LevelController StartCampaignLevel(bool arcade)
		{
			LevelManifest.LevelInfo info = new LevelManifest.LevelInfo { levelName = "Level 1", sceneName = "Level 1", introVideos = new string[0], outroVideos = new string[0], parTime = 120 };
			Manifest(new List<LevelManifest.LevelInfo> { info }, new List<LevelManifest.ArenaInfo>());
			CampaignSession session = CampaignSession.Create(arcade, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = info;
			return StartLevel(info.sceneName, false);
		}

		// Res/PauseMenu_Data: one panel object a PanelType (the Debug one a DebugMenu with its
		// buttons), and for each PauseState a set of buttons under the pause group with its title.
		static PauseMenu PauseMenuPrefab()
		{
			return Prefab<PauseMenu>("PauseMenu_Data", m =>
			{
				List<GameObject> panels = new List<GameObject>();
				for (int i = 0; i < (int)PauseMenu.PanelType.Total; i++)
					panels.Add(Child(m.transform, ((PauseMenu.PanelType)i).ToString()).gameObject);
				DebugMenu debug = panels[(int)PauseMenu.PanelType.Debug].AddComponent<DebugMenu>();
				Fill(debug, 3);
				Child(debug.contentGroup, "GodMode");
				typeof(PauseMenu).GetField("panelGOs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, panels);
				Type setType = typeof(PauseMenu).GetNestedType("MenuSet", BindingFlags.NonPublic);
				Array sets = Array.CreateInstance(setType, (int)PauseMenu.PauseState.Total);
				LayoutGroup group = (LayoutGroup)typeof(PauseMenu).GetField("pauseGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m);
				for (int i = 0; i < sets.Length; i++)
				{
					object set = Activator.CreateInstance(setType, true);
					Button resume = Child(group.transform, "Resume").gameObject.AddComponent<Button>();
					setType.GetField("buttons").SetValue(set, new List<Button> { resume });
					setType.GetField("title").SetValue(set, ((PauseMenu.PauseState)i).ToString());
					sets.SetValue(set, i);
				}
				typeof(PauseMenu).GetField("pauseMenuSets", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, sets);
			});
		}

		public static string FreshDataPath()
		{
			string path = Path.Combine(Path.GetTempPath(), "JobsPlay", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		// The end of a test run on such a folder: the stand-in's loop and paths reset, the folder gone.
		public static void CleanUp(string path)
		{
			UnityEngine.StandIn.PlayerLoop.Reset();
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}
	}
}
