using UnityEngine;

/// <summary>
/// A named set of assets to preload, handed to the preload manager as late loads.
/// </summary>
public class PreloadAssetPack : MonoBehaviour
{
	public PreloadAsset[] assets = new PreloadAsset[0];

	/// <summary>
	/// Queues every asset of every pack, tagged with its pack's name for error messages. Null packs
	/// are skipped.
	/// </summary>
	public static void AddAllToManager(PreloadAssetPack[] packs)
	{
		if (packs == null)
		{
			return;
		}
		for (int i = 0; i < packs.Length; i++)
		{
			if (packs[i] == null || packs[i].assets == null)
			{
				continue;
			}
			for (int j = 0; j < packs[i].assets.Length; j++)
			{
				packs[i].assets[j].assetSource = packs[i].name;
				SceneManagerResource<PreloadManager>.Instance.AddLateLoadAsset(packs[i].assets[j]);
			}
		}
	}
}
