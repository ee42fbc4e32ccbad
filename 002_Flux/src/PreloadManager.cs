using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads a level's heavy assets ahead of play and keeps them alive while it exists: its own list,
/// plus late loads that packs add. Assets that must touch a renderer start at the end of a frame,
/// in the render phase. Prefab assets are instanced under this object; destroying it frees them.
/// </summary>
public class PreloadManager : SceneManagerResource<PreloadManager>
{
	public List<PreloadAsset> assets = new List<PreloadAsset>();

	public MeshRenderer primitiveMeshRenderer;
	public SpriteRenderer primitiveSpriteRenderer;

	private List<PreloadAsset> started = new List<PreloadAsset>();
	private List<PreloadAsset> lateLoads = new List<PreloadAsset>();
	private List<PreloadAsset> renderLoads = new List<PreloadAsset>();
	private bool loadLateAssets;
	private bool renderLoadPending;

	/// <summary>
	/// True until every started asset has finished, and every queued one has started.
	/// </summary>
	public bool IsLoading
	{
		get
		{
			if (renderLoads.Count > 0 || (loadLateAssets && lateLoads.Count > 0))
			{
				return true;
			}
			for (int i = 0; i < started.Count; i++)
			{
				if (started[i].IsLoading)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Starts this manager's own assets; with includeLateLoads the late loads start too, now and as
	/// they are added.
	/// </summary>
	public void PreloadAll(bool includeLateLoads)
	{
		loadLateAssets = includeLateLoads;
		for (int i = 0; i < assets.Count; i++)
		{
			if (!started.Contains(assets[i]) && !renderLoads.Contains(assets[i]))
			{
				Begin(assets[i]);
			}
		}
		StartLateLoads();
	}

	public void AddLateLoadAsset(PreloadAsset asset)
	{
		lateLoads.Add(asset);
	}

	private void StartLateLoads()
	{
		if (!loadLateAssets)
		{
			return;
		}
		// Starting an asset may queue more (a pack), so the list is emptied before each start.
		while (lateLoads.Count > 0)
		{
			PreloadAsset asset = lateLoads[0];
			lateLoads.RemoveAt(0);
			Begin(asset);
		}
	}

	private void Begin(PreloadAsset asset)
	{
		if (asset.RequiresRender)
		{
			renderLoads.Add(asset);
		}
		else
		{
			started.Add(asset);
			asset.StartLoad(transform);
		}
	}

	private void Update()
	{
		for (int i = 0; i < started.Count; i++)
		{
			started[i].Update();
		}
		StartLateLoads();
		if (renderLoads.Count > 0 && !renderLoadPending)
		{
			renderLoadPending = true;
			StartCoroutine(StartRenderLoads());
		}
	}

	private IEnumerator StartRenderLoads()
	{
		yield return new WaitForEndOfFrame();
		while (renderLoads.Count > 0)
		{
			PreloadAsset asset = renderLoads[0];
			renderLoads.RemoveAt(0);
			started.Add(asset);
			asset.StartLoad(transform);
		}
		renderLoadPending = false;
	}

	/// <summary>
	/// A hidden quad whose material preloaded textures and shaders are set on, so they get uploaded.
	/// </summary>
	public MeshRenderer GetPrimitiveMeshRenderer()
	{
		if (primitiveMeshRenderer == null)
		{
			GameObject go = new GameObject("PrimitiveMesh");
			go.transform.SetParent(transform, false);
			primitiveMeshRenderer = go.AddComponent<MeshRenderer>();
			primitiveMeshRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
		}
		return primitiveMeshRenderer;
	}

	/// <summary>
	/// A hidden sprite renderer that preloaded sprites are set on.
	/// </summary>
	public SpriteRenderer GetPrimitiveSpriteRenderer()
	{
		if (primitiveSpriteRenderer == null)
		{
			GameObject go = new GameObject("PrimitiveSprite");
			go.transform.SetParent(transform, false);
			primitiveSpriteRenderer = go.AddComponent<SpriteRenderer>();
		}
		return primitiveSpriteRenderer;
	}

	public override void OnDestroy()
	{
		for (int i = 0; i < started.Count; i++)
		{
			started[i].Destroy();
		}
		started.Clear();
		base.OnDestroy();
	}
}
