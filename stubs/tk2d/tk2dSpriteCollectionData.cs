// Stand-in for 2D Toolkit's tk2dSpriteCollectionData: the collection's sprite names and textures, and its per-platform copy.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public List<string> spriteNames = new List<string>();
	public Texture[] textures = new Texture[0];
	/// <summary>Resource GUID of this collection's copy for the current platform (tk2dSystem.CurrentPlatform); empty when there is none.</summary>
	public string PlatformGUID = "";
	private tk2dSpriteCollectionData platformInst;

	/// <summary>The copy for the current platform, loaded through tk2dSystem, or this collection.</summary>
	public tk2dSpriteCollectionData inst
	{
		get
		{
			if (platformInst == null)
			{
				platformInst = string.IsNullOrEmpty(PlatformGUID) ? null : tk2dSystem.LoadResourceByGUID<tk2dSpriteCollectionData>(PlatformGUID);
				if (platformInst == null)
					platformInst = this;
			}
			return platformInst;
		}
	}

	/// <summary>Drops the platform copy, so the next inst loads it again (after the platform changed).</summary>
	public void ResetPlatformData()
	{
		platformInst = null;
	}

	public int GetSpriteIdByName(string name)
	{
		return spriteNames.IndexOf(name);
	}
}
