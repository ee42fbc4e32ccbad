/*
 * Every test gets its own folder from SceneBuilder.FreshDataPath and a reset player loop, and
 * Dispose hands the folder to SceneBuilder.CleanUp. xUnit builds a new instance for each test, so
 * profile keys one test saves are not read by another. The first test steps frames by hand and
 * reads Jump's edges, and the second saves bindings for sensor 1 and reloads them.
 */
using System;
using System.IO;
using Game.Tests.JobsPlay;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J43: InputManager's sensors read the devices (through Rewired, over the stand-in's Input
	// state) once a frame and give press, hold and release edges; a sensor's bindings are kept as
	// profile keys and come back when the mappings are loaded again.
	public class InputTests : IDisposable
	{
		readonly string persistent = SceneBuilder.FreshDataPath();

		public InputTests()
		{
			PlayerLoop.Reset();
			// Profile data written during the test goes under this test's own folder.
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			SceneBuilder.CleanUp(persistent);
		}

		[Fact]
		public void APressIsAnActionForOneFrameThenHeldThenReleased()
		{
			InputManager input = SingletonResource<InputManager>.Instance;
			// With no axis set, one frame leaves Jump not held.
			PlayerLoop.Step();
			Assert.False(input.GetActionActive(InputManager.ActionType.Jump));

			// An axis at 1 stands for the button held down; sensors read once a frame, so the
			// press shows only after the next Step.
			InputState.SetAxis("Jump", 1f);
			PlayerLoop.Step();
			Assert.True(input.GetActionThisFrame(InputManager.ActionType.Jump));
			// The second argument picks the sensor: the press is seen on sensor 0 only.
			Assert.True(input.GetActionThisFrame(InputManager.ActionType.Jump, 0));
			Assert.False(input.GetActionThisFrame(InputManager.ActionType.Jump, 1));
			Assert.False(input.GetActionThisFrame(InputManager.ActionType.Attack1));

			// On a second frame with the axis still at 1, the press edge is gone and the hold
			// remains.
			PlayerLoop.Step();
			Assert.False(input.GetActionThisFrame(InputManager.ActionType.Jump));
			Assert.True(input.GetActionActive(InputManager.ActionType.Jump));

			InputState.SetAxis("Jump", 0f);
			PlayerLoop.Step();
			Assert.True(input.GetActionReleased(InputManager.ActionType.Jump));
			Assert.False(input.GetActionActive(InputManager.ActionType.Jump));
			// After the release, LastActionSensor is 0, the sensor the Jump came from.
			Assert.Equal(0, input.LastActionSensor);
		}

		[Fact]
		public void SavedBindingsComeBackWhenTheMappingsAreLoadedAgain()
		{
			InputManager input = SingletonResource<InputManager>.Instance;
			InputSensor sensor = input.GetSensor(1);
			sensor.mappings[(int)InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Space);
			// Space becomes Jump's main key for sensor 1, and W its alternate.
			sensor.mappings[(int)InputManager.ActionType.Jump].alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.W);
			sensor.SaveMappings();
			UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
			// The key is stored as the KeyCode's int in profile 0, under the pref key built from
			// "Jump_1_key_".
			Assert.Equal((int)KeyCode.Space, profile.GetInt(InputManager.GetPrefKey("Jump_1_key_"), 0));

			// The mappings are read back from the profile, so the asserts below see the saved
			// keys.
			input.LoadMappings(true);
			InputManager.ActionMapping jump = input.GetSensor(1).mappings[(int)InputManager.ActionType.Jump];
			Assert.Equal(KeyCode.Space, jump.key);
			Assert.Equal(KeyCode.W, jump.alternateMapping.key);
			// Sensor 0 was never bound, so its Jump key is None: a saved binding stays with its
			// sensor.
			Assert.Equal(KeyCode.None, input.GetSensor(0).mappings[(int)InputManager.ActionType.Jump].key);
		}
	}
}
