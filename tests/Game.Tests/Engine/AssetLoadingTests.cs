/*
 * Checks that AssetBundleUtils.LoadAssetAsync completes only over later frames. At first the
 * operation is not done and has no asset. Within 10 frames it yields the text of the file under
 * this test folder's TestAssets.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Engine
{
	public class AssetLoadingTests
	{
		public AssetLoadingTests()
		{
			PlayerLoop.Reset();
			Application.dataPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), "tests", "Game.Tests", "Engine", "TestAssets");
		}

		[Fact]
		public void LoadAssetAsyncFinishesAfterFramesWithTheFileText()
		{
			AssetBundleUtils.AssetBundleAsyncOperation op = AssetBundleUtils.LoadAssetAsync<TextAsset>("Data/testcredits");

			Assert.False(op.IsDone);
			Assert.Null(op.GetAsset<TextAsset>());
			Assert.True(PlayerLoop.RunUntil(() => op.IsDone, 10));
			Assert.Equal("Credits from the test bundle\nSecond line", op.GetAsset<TextAsset>().text);
		}
	}
}
