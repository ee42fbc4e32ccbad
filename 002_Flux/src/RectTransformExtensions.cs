using UnityEngine;

/// <summary>
/// Moves a RectTransform on one axis of its anchored position, keeping the other.
/// </summary>
public static class RectTransformExtensions
{
	public static void SetX(this RectTransform rectTransform, float x)
	{
		Vector2 position = rectTransform.anchoredPosition;
		position.x = x;
		rectTransform.anchoredPosition = position;
	}

	public static void SetY(this RectTransform rectTransform, float y)
	{
		Vector2 position = rectTransform.anchoredPosition;
		position.y = y;
		rectTransform.anchoredPosition = position;
	}
}
