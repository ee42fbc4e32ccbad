using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a Graphic (Image, Text, RawImage...) by changing only the alpha of its colour.
/// </summary>
public static class GraphicExtensions
{
	public static void SetAlpha(this Graphic graphic, float alpha)
	{
		Color color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}
}
