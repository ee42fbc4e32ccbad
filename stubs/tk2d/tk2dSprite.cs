// Stand-in for 2D Toolkit's tk2dSprite (no renderer): sprite id, color and scale, and the quad mesh it would draw, a unit square without art.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData Collection;
	[SerializeField]
	private int _spriteId;
	[SerializeField]
	private Color _color = Color.white;
	[SerializeField]
	private Vector3 _scale = Vector3.one;
	private Vector3[] meshVertices;

	public int spriteId
	{
		get { return _spriteId; }
		set { _spriteId = value; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			ForceBuild();
		}
	}

	/// <summary>The built quad's corners in local space (bottom left, bottom right, top left, top right).</summary>
	public Vector3[] MeshVertices
	{
		get
		{
			if (meshVertices == null)
				ForceBuild();
			return meshVertices;
		}
		set { meshVertices = value; }
	}

	public int GetSpriteIdByName(string name)
	{
		return Collection == null ? -1 : Collection.GetSpriteIdByName(name);
	}

	public void SetSprite(int newSpriteId)
	{
		_spriteId = newSpriteId;
	}

	public void SetSprite(string spriteName)
	{
		int id = GetSpriteIdByName(spriteName);
		if (id >= 0)
			SetSprite(id);
	}

	public virtual void ForceBuild()
	{
		meshVertices = new Vector3[]
		{
			new Vector3(-0.5f * _scale.x, -0.5f * _scale.y, 0),
			new Vector3(0.5f * _scale.x, -0.5f * _scale.y, 0),
			new Vector3(-0.5f * _scale.x, 0.5f * _scale.y, 0),
			new Vector3(0.5f * _scale.x, 0.5f * _scale.y, 0)
		};
	}

	/// <summary>Local bounds of the mesh.</summary>
	public Bounds GetBounds()
	{
		Vector3[] vertices = MeshVertices;
		Bounds bounds = new Bounds(vertices[0], Vector3.zero);
		for (int i = 1; i < vertices.Length; i++)
			bounds.Encapsulate(vertices[i]);
		return bounds;
	}
}
