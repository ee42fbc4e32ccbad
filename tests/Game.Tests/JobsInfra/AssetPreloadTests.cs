// J41: the menu's asset preload (AssetLoadManager, a SingletonResource) loads the tk2d resource list
// from its bundle, then preloads each popup and data prefab through the singleton bases, holding
// scene loads until the needed stages are through.
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class AssetPreloadTests
{
	public AssetPreloadTests()
	{
		PlayerLoop.Reset();
		Application.dataPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), "tests", "Game.Tests", "JobsInfra", "TestAssets");
		tk2dSystem.RefreshInstance(null);
	}

	[Fact]
	public void PreloadLoadsTk2dResourceListAndHoldsSceneLoadsUntilItsStagesAreThrough()
	{
		AssetLoadManager.Instance.StartPreload(true);
		Assert.False(AssetLoadManager.Instance.CanLoadScenes);

		Assert.True(PlayerLoop.RunUntil(() => AssetLoadManager.Instance.IsDone, 120));
		Assert.True(AssetLoadManager.Instance.CanLoadScenes);
		Assert.False(AssetLoadManager.Instance.IsLoading);
		Assert.True(tk2dSystem.inst.HasResourceAssetData);
	}
}
