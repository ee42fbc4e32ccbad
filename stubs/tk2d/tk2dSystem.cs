// Stand-in for 2D Toolkit's tk2dSystem, tk2dSystemAssetData and tk2dResource: the current texture platform and resources found by GUID.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A static instance holds a GUID-to-resource table that AddAllResourceReferences fills.
/// LoadResourceByGUID reads only that table and gives null for an unknown GUID or a missing
/// resource.
/// </summary>
public class tk2dResource : ScriptableObject
{
	public UnityEngine.Object objectReference;
}

/// <summary>The game's list of every tk2d resource with its GUID, loaded from the tk2d bundle.</summary>
public class tk2dSystemAssetData : ScriptableObject
{
	public string[] guids = new string[0];
	public tk2dResource[] resources = new tk2dResource[0];
}

public class tk2dSystem : ScriptableObject
{
	private static tk2dSystem instance;
	private static string currentPlatform = "";
	private readonly Dictionary<string, tk2dResource> resourceReferences = new Dictionary<string, tk2dResource>();

	public static string CurrentPlatform
	{
		get { return currentPlatform; }
		set { currentPlatform = value ?? ""; }
	}

	/// <summary>The system, made blank if none was loaded.</summary>
	public static tk2dSystem inst
	{
		get
		{
			if (instance == null)
				instance = CreateInstance<tk2dSystem>();
			return instance;
		}
	}

	public static tk2dSystem inst_NoCreate
	{
		get { return instance; }
	}

	public static bool HasInstance
	{
		get { return instance != null; }
	}

	public static void RefreshInstance(tk2dSystem system)
	{
		instance = system;
	}

	public static AssetBundleManager.LoadAssetOp LoadSystemAssetBundle()
	{
		return AssetBundleManager.Instance.LoadAssetResourceAsync<tk2dSystem>("tk2d/tk2dSystem");
	}

	public static T LoadResourceByGUID<T>(string guid) where T : UnityEngine.Object
	{
		tk2dResource resource;
		if (guid == null || !inst.resourceReferences.TryGetValue(guid, out resource) || resource == null)
			return null;
		return resource.objectReference as T;
	}

	public bool HasResourceAssetData { get; private set; }

	public bool HasResourceReference(string guid)
	{
		return resourceReferences.ContainsKey(guid);
	}

	public void AddResourceReference(string guid, tk2dResource resource)
	{
		resourceReferences[guid] = resource;
	}

	public void AddAllResourceReferences(tk2dSystemAssetData data)
	{
		if (data == null)
			return;
		for (int i = 0; i < data.guids.Length && i < data.resources.Length; i++)
			AddResourceReference(data.guids[i], data.resources[i]);
		HasResourceAssetData = true;
	}
}
