/*
 * Singleton registry of skeleton data assets that holds each asset at most once. It looks them up
 * by reference or by name, and can drop every held asset's sprite collection.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class SkeletonReferenceManager : Candlelight.Singleton<SkeletonReferenceManager>
{
	private List<SkeletonDataAsset> heldRefs;
	public SkeletonReferenceManager()
	{
		this.heldRefs = new List<SkeletonDataAsset>();
	}

	public void AddRef(SkeletonDataAsset skel)
	{
		if (!this.heldRefs.Contains(skel))
		{
			this.heldRefs.Add(skel);
		}
	}

	public bool HasRef(SkeletonDataAsset skel)
	{
		return this.heldRefs.Contains(skel);
	}

	public bool HasRef(string name)
	{
		for (int i = 0; i < this.heldRefs.Count; i++)
		{
			if (this.heldRefs[i].name == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Matches by name; if two held assets share a name, the one added first is returned.
	/// </summary>
	public SkeletonDataAsset GetSkeletonDataAsset(string name)
	{
		for (int i = 0; i < this.heldRefs.Count; i++)
		{
			if (this.heldRefs[i].name == name)
			{
				return this.heldRefs[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Only clears the spriteCollection field; the assets themselves stay registered.
	/// </summary>
	public void ClearCachedTextures()
	{
		for(int i = 0; i < this.heldRefs.Count; i++)
		{
			heldRefs[i].spriteCollection = null;
		}
	}
}
