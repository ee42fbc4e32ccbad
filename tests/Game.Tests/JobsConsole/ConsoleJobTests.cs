// The console jobs J27-J34: one typed command each, through the first commit's command classes, asserting what it changed.
using System;
using System.IO;
using Game.Tests.JobsPlay;
using Game.Tests.JobsWorld;
using LunarPlugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WellFired;
using Xunit;

public class ConsoleJobTests : IDisposable
{
	/// <summary>
	/// Collects everything the commands print, for the text assertions.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// Each test gets its own save folder; it becomes the persistent data path and is removed in
	/// Dispose.
	/// </summary>
	readonly string saves = SceneBuilder.FreshDataPath();

	public ConsoleJobTests()
	{
		PlayerLoop.Reset();
		Application.persistentDataPath = saves;
		Lunar.Output = output;
		ObjectCommandData.primarySelection = null;
	}

	/// <summary>
	/// Puts back every static the commands may change: console output, selection and its event,
	/// session, god mode, the options switch, blackboard players and unlock overrides.
	/// </summary>
	public void Dispose()
	{
		Lunar.Output = null;
		ObjectCommandData.primarySelection = null;
		ObjectCommandData.SelectionsUpdated = null;
		GlobalVariables.gameSession = null;
		GlobalVariables.godMode = false;
		GlobalVariables.disableOptions = false;
		AIBlackboard.Instance.ClearPlayers();
		UnlockManager.Instance.ClearUnlockOverrides();
		SceneBuilder.CleanUp(saves);
	}

	/// <summary>
	/// Creates a named child carrying T; false keeps the child's local transform values as they
	/// are.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static ConsolePopup OpenPopup()
	{
		GameObject root = new GameObject("ConsolePopup");
		// The root stays inactive while its references are wired, so the popup's start-up code
		// finds them set once the root is activated.
		root.SetActive(false);
		ConsolePopup popup = root.AddComponent<ConsolePopup>();
		popup.console = Child<ConsoleCanvas>(root, "Console");
		popup.childEventSystem = Child<EventSystem>(root, "EventSystem");
		// One InputField serves as both the popup's consoleInput and the canvas's inputField.
		popup.consoleInput = popup.console.inputField = Child<InputField>(root, "Input");
		popup.currentSelectedText = Child<Text>(root, "Selected");
		root.SetActive(true);
		popup.Show();
		return popup;
	}

	[Fact]
	public void J27_AnEnteredLineRunsAndTheReopenedConsoleGetsItAndTheSelectionBackFromTheSession()
	{
		// A session is needed because the history and selection are stored on it when the popup
		// hides and read back when the next one opens.
		GlobalVariables.gameSession = new GameSession();
		ConsolePopup first = OpenPopup();
		// Invoking onEndEdit submits the line, and the command runs at once, as the god mode check
		// shows.
		first.console.inputField.onEndEdit.Invoke("tgm");
		Assert.True(GlobalVariables.godMode);
		ObjectCommandData.primarySelection = new GameObject("Gate");
		first.Hide();
		// One step lets the hide finish and store its state; the live selection is then cleared,
		// so the later "Gate" can only come from the session.
		PlayerLoop.Step();
		ObjectCommandData.primarySelection = null;

		ConsolePopup second = OpenPopup();

		Assert.Equal("Gate", ObjectCommandData.primarySelection.name);
		Assert.Equal("Current Selected: Gate", second.currentSelectedText.text);
		Assert.Equal(new[] { "tgm" }, second.console.GetHistory());
	}

	[Fact]
	public void J28_TgmTurnsGodModeOn()
	{
		Assert.True(Lunar.Execute("tgm"));

		Assert.True(GlobalVariables.godMode);
		Assert.Equal("God mode is now ON", output.ToString().Trim());
	}

	[Fact]
	public void J28_SetContinuesGivesEachPlayerTheTypedCountAndPrintContinuesShowsIt()
	{
		// The result has two entries, so the typed count is given to two players.
		GlobalVariables.gameSession = new CampaignSession { isArcade = true };

		Assert.True(Lunar.Execute("set_continues 1"));
		Lunar.Execute("print_continues");

		Assert.Equal(new[] { 1, 1 }, GlobalVariables.PlayerContinuesCount);
		Assert.Equal("1,1", output.ToString().Trim());
	}

	[Fact]
	public void J29_PlaySequencePlaysTheSequencerOfThatName()
	{
		// Two sequencers exist, so the test can show that only the named one plays.
		USSequencer intro = new GameObject("Intro").AddComponent<USSequencer>();
		intro.Duration = 5f;
		USSequencer outro = new GameObject("Outro").AddComponent<USSequencer>();
		outro.Duration = 5f;

		Assert.True(Lunar.Execute("play_sequence Intro"));

		Assert.True(intro.IsPlaying);
		Assert.False(outro.IsPlaying);
		Assert.Equal("Playing Intro", output.ToString().Trim());
	}

	[Fact]
	public void J30_SelectPlayerPicksTheBlackboardPlayerForTheObjectCommands()
	{
		GameObject player = new GameObject("Player1");
		// The only child, Head, is listed as index 0 followed by its component type.
		Child<Transform>(player, "Head");
		// select_player 0 takes the first player registered on the blackboard.
		AIBlackboard.Instance.AddPlayer(player);

		Assert.True(Lunar.Execute("select_player 0"));
		Lunar.Execute("list_object_children");

		Assert.Same(player, ObjectCommandData.primarySelection);
		Assert.Equal("0.Head (UnityEngine.Transform)", output.ToString().Trim());
	}

	[Fact]
	public void J30_SelectWeaponAndSelectStrongWeaponReportAnEmptyHandedPlayerAndKeepTheSelection()
	{
		HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
		ObjectCommandData.primarySelection = hero.gameObject;

		// With nothing in hand both commands still return true; each prints an error and leaves
		// the selection as it was.
		Assert.True(Lunar.Execute("select_weapon"));
		Assert.True(Lunar.Execute("select_strong_weapon"));

		Assert.Same(hero.gameObject, ObjectCommandData.primarySelection);
		Assert.Equal("error: Selected player is not holding a weapon." + Environment.NewLine + "error: Selected player holds no strong weapon.", output.ToString().Trim());
	}

	[Fact]
	public void J31_SetUsesChangesTheSelectedWeaponsUses()
	{
		Weapon weapon = new GameObject("Axe").AddComponent<Weapon>();
		ObjectCommandData.primarySelection = weapon.gameObject;

		Assert.True(Lunar.Execute("set_uses 7"));
		Lunar.Execute("print_uses");

		Assert.Equal(7, weapon.uses);
		Assert.Equal("7", output.ToString().Trim());
	}

	[Fact]
	public void J31_StoredHeavyWeaponIsRestoredIntoThePlayersHands()
	{
		HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
		// The hero is made the level's only player and given a profile before the weapon commands
		// run.
		SceneBuilder.Add<LevelController>("LevelController").players = new[] { hero };
		hero.userProfile = new SimulatedUserProfile("player");
		GameObject trident = new GameObject("Trident");
		trident.AddComponent<Weapon>().attackType = Weapon.AttackType.Heavy;
		// store_heavy_weapon finds "Trident" among the registered weapon prefabs; this one is
		// marked Heavy.
		WeaponPrefabData.Instance.weaponPrefabs = new[] { trident };

		Assert.True(Lunar.Execute("store_heavy_weapon Trident"));
		Assert.True(Lunar.Execute("restore_weapons"));
		// Two frames let the restored weapon be created and put in the hero's hands; its name has
		// Unity's "(Clone)" suffix from instantiation.
		PlayerLoop.RunFrames(2);

		Assert.Equal("Trident(Clone)", hero.HeldWeapon.name);
	}

	[Fact]
	public void J32_UnlockAllOfOneTypeUnlocksOnlyThatType()
	{
		UnlockManager.Instance.Init(new SimulatedUserProfile("player"));

		// -t limits the unlock to one unlock type; list_unlocks then prints each entry as
		// name(Type)=state.
		Assert.True(Lunar.Execute("unlock_all -t Level"));
		Lunar.Execute("list_unlocks");

		string text = output.ToString();
		Assert.Contains("level_2(Level)=unlocked", text);
		Assert.Contains("character_brennus(Character)=locked", text);
		Assert.False(UnlockManager.Instance.IsLocked("level_2"));
	}

	[Fact]
	public void J33_DeleteLocalLeaderboardDeletesItsFile()
	{
		Directory.CreateDirectory(saves);
		// The command deletes the file named leaderboard_<name>.txt in the persistent data path.
		string file = Path.Combine(saves, "leaderboard_arena.txt");
		File.WriteAllText(file, "");

		Assert.True(Lunar.Execute("delete_local_leaderboard arena"));

		Assert.False(File.Exists(file));
		// The printed message gives the full path in quotes.
		Assert.Equal("\"" + file + "\" deleted", output.ToString().Trim());
	}

	[Fact]
	public void J34_DisableOptionsSetsTheKioskSwitchAndEnableClearsIt()
	{
		// Each command sets one static switch and prints its own line.
		Assert.True(Lunar.Execute("disable_options"));
		Assert.True(GlobalVariables.disableOptions);
		Assert.True(Lunar.Execute("enable_options"));
		Assert.False(GlobalVariables.disableOptions);
		Assert.Equal("Option Menus are disabled" + Environment.NewLine + "Option Menus are enabled", output.ToString().Trim());
	}
}
