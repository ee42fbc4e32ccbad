/*
 * Checks the three singleton bases. A Singleton made on demand is named after its type and kept
 * across a scene load, while one already placed in a scene is returned but goes with that scene. A
 * SingletonResource without a prefab falls back to a plain new object that updates each frame.
 * SceneManagerAssetBundle builds a fresh instance from the bundle prefab in each scene. The two
 * service classes only count their Awake and Update calls for these checks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Engine
{
	public class PlainSingletonService : Singleton<PlainSingletonService>
	{
		/// <summary>
		/// Counts Awake calls, so the test can see that the instance was built exactly once.
		/// </summary>
		public int awakeCalls;

		void Awake()
		{
			awakeCalls++;
		}
	}

	public class ResourceSingletonService : SingletonResource<ResourceSingletonService>
	{
		public int updates;

		void Update()
		{
			updates++;
		}
	}

	public class SingletonTests
	{
		public SingletonTests()
		{
			PlayerLoop.Reset();
		}

		[Fact]
		public void SingletonCreatesAPersistentInstanceWhenNoneExists()
		{
			PlainSingletonService first = PlainSingletonService.Instance;

			Assert.NotNull(first);
			Assert.Equal(1, first.awakeCalls);
			// An instance made on demand is named "(singleton) " followed by the type's full name.
			Assert.Equal("(singleton) Game.Tests.Engine.PlainSingletonService", first.gameObject.name);
			Assert.Same(first, PlainSingletonService.Instance);

			SceneManager.LoadScene("OtherScene");
			// One step lets the requested scene load take effect before the checks.
			PlayerLoop.Step();
			Assert.Equal("OtherScene", SceneManager.GetActiveScene().name);
			// Unity's == reports a destroyed object as null, so == and != test whether the object
			// survived, where a plain null check would not.
			Assert.True(first != null);
			Assert.Same(first, PlainSingletonService.Instance);
		}

		// A copy placed in a scene goes with that scene; the next call then makes a persistent one.
		[Fact]
		public void SingletonFoundInASceneIsReplacedAfterThatSceneGoes()
		{
			PlainSingletonService placed = new GameObject("Services").AddComponent<PlainSingletonService>();
			Assert.Same(placed, PlainSingletonService.Instance);

			SceneManager.LoadScene("OtherScene");
			PlayerLoop.Step();
			Assert.True(placed == null);
			Assert.True(PlainSingletonService.Instance != null);
		}

		[Fact]
		public void SingletonResourceFallsBackToANewObjectWithoutAPrefab()
		{
			ResourceSingletonService service = ResourceSingletonService.Instance;

			Assert.NotNull(service);
			Assert.Same(service, ResourceSingletonService.Instance);
			PlayerLoop.RunFrames(3);
			Assert.Equal(3, service.updates);
		}

		// Res/DifficultyPopup_Data comes from the bundles; the scene's copy goes with the scene,
		// the prefab stays and serves the next scene a whole screen.
		[Fact]
		public void SceneManagerAssetBundleBuildsEachScenesScreenFromTheBundlePrefab()
		{
			// The prefab's option list is stored inactive, so the active check after Show shows
			// that each new instance turns it on while the prefab stays untouched for the second
			// pass.
			AssetFiles.AddPrefab("Res/DifficultyPopup_Data", JobsPlay.SceneBuilder.Prefab<DifficultyPopup>("DifficultyPopup_Data", p => p.optionParent.gameObject.SetActive(false)).gameObject);
			for (int i = 0; i < 2; i++)
			{
				DifficultyPopup popup = SceneManagerAssetBundle<DifficultyPopup>.Instance;
				popup.Show(false);
				PlayerLoop.RunFrames(2);
				Assert.True(popup.optionParent.gameObject.activeSelf);

				SceneManager.LoadScene("Level" + (i + 1));
				PlayerLoop.Step();
				Assert.True(popup == null);
			}
		}
	}
}
