// Stand-in for the Standard Assets ImageEffects helper class: a blit through a material.
using UnityEngine;

public static class ImageEffects
{
	public static void BlitWithMaterial(Material material, RenderTexture source, RenderTexture destination)
	{
		Graphics.Blit(source, destination, material);
	}
}
