/*
 * Recycles render textures: GetRenderTexture takes out a pooled texture matching width, height,
 * depth and format exactly, or creates a new one; PushRenderTexture returns one for reuse, and
 * DestroyAll releases the pooled ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderTexturePool
{
	private List<RenderTexture> rtts = new List<RenderTexture>();
	public RenderTexturePool()
	{

	}

	public RenderTexture GetRenderTexture(int width, int height, int depth, RenderTextureFormat format)
	{
		for(int i = 0; i < rtts.Count; i++)
		{
			if(rtts[i].width == width && rtts[i].height == height && rtts[i].depth == depth && rtts[i].format == format)
			{
				RenderTexture found = rtts[i];
				// Removed so the same texture cannot be handed out twice.
				rtts.RemoveAt(i);
				return found;
			}
		}

		return (new RenderTexture(width, height, depth, format));
	}

	public void PushRenderTexture(RenderTexture rtt)
	{
		rtts.Add(rtt);
	}

	public void DestroyAll()
	{
		for(int i = 0; i < rtts.Count; i++)
		{
			rtts[i].Release();
		}
		
		rtts.Clear();
	}
}
