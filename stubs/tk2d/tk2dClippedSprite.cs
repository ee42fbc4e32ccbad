// Stand-in for 2D Toolkit's tk2dClippedSprite: a sprite whose quad is cut to ClipRect (fractions of the sprite).
using UnityEngine;

public class tk2dClippedSprite : tk2dSprite
{
	[SerializeField]
	private Rect _clipRect = new Rect(0, 0, 1, 1);

	public Rect ClipRect
	{
		get { return _clipRect; }
		set
		{
			_clipRect = value;
			ForceBuild();
		}
	}

	public override void ForceBuild()
	{
		base.ForceBuild();
		Vector3[] vertices = MeshVertices;
		Vector3 min = vertices[0], size = vertices[3] - vertices[0];
		float x0 = min.x + size.x * _clipRect.xMin, x1 = min.x + size.x * _clipRect.xMax;
		float y0 = min.y + size.y * _clipRect.yMin, y1 = min.y + size.y * _clipRect.yMax;
		MeshVertices = new Vector3[] { new Vector3(x0, y0, 0), new Vector3(x1, y0, 0), new Vector3(x0, y1, 0), new Vector3(x1, y1, 0) };
	}
}
