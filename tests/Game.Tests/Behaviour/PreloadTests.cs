using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A level's preload (J14, J41): LevelController hands its packs to the PreloadManager, asks it to
// preload everything and waits while it is loading.
public class PreloadTests
{
	public PreloadTests()
	{
		PlayerLoop.Reset();
		Application.dataPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), "tests", "Game.Tests", "Behaviour", "TestAssets");
	}

	[Fact]
	public void PacksAddedBeforePreloadAllAreLoadedBeforeLoadingEnds()
	{
		PreloadManager manager = SceneManagerResource<PreloadManager>.Instance;
		PreloadAsset portrait = new PreloadAsset { assetType = PreloadAsset.AssetType.Sprite, resourceName = "Preload/portrait" };
		PreloadAssetPack pack = new GameObject("Level3Pack").AddComponent<PreloadAssetPack>();
		pack.assets = new PreloadAsset[] { portrait };

		PreloadAssetPack.AddAllToManager(new PreloadAssetPack[] { pack });
		manager.PreloadAll(true);
		Assert.True(manager.IsLoading);
		Assert.True(PlayerLoop.RunUntil(() => !manager.IsLoading, 60));

		Assert.NotNull(portrait.ResourceReference);
		Assert.Equal("Level3Pack", portrait.assetSource);
		Assert.True(portrait.LoadFinishTime >= portrait.LoadStartTime);
	}

	// A prefab that no resource holds is logged as missing, and the assets after it still load.
	[Fact]
	public void APrefabThatIsNotThereLeavesTheRestOfThePackLoading()
	{
		PreloadManager manager = SceneManagerResource<PreloadManager>.Instance;
		PreloadAsset missing = new PreloadAsset { assetType = PreloadAsset.AssetType.Prefab, resourceName = "Preload/no_such_prefab" };
		PreloadAsset portrait = new PreloadAsset { assetType = PreloadAsset.AssetType.Sprite, resourceName = "Preload/portrait" };
		PreloadAssetPack pack = new GameObject("Level3Pack").AddComponent<PreloadAssetPack>();
		pack.assets = new PreloadAsset[] { missing, portrait };

		PreloadAssetPack.AddAllToManager(new PreloadAssetPack[] { pack });
		manager.PreloadAll(true);
		Assert.True(PlayerLoop.RunUntil(() => !manager.IsLoading, 60));
		PlayerLoop.RunFrames(2);

		Assert.Null(missing.LoadedObject);
		Assert.NotNull(portrait.ResourceReference);
	}
}
