// Stand-in for Unity's Canvas, CanvasGroup and UIVertex (nothing is drawn): settings held as set.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder;
		public float scaleFactor = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
	}
}
