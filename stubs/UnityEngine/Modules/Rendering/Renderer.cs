// Stand-in for Unity's Renderer and its kinds (nothing is drawn): materials and sorting, with
// bounds taken from the transform.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_SharedMaterial;

		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return m_SharedMaterial; }
			set { m_SharedMaterial = value; }
		}

		// The first read makes the renderer its own copy, as the engine does.
		public Material material
		{
			get
			{
				if (m_SharedMaterial != null && m_SharedMaterial.owner != this)
				{
					m_SharedMaterial = new Material(m_SharedMaterial) { owner = this };
				}
				return m_SharedMaterial;
			}
			set
			{
				m_SharedMaterial = value;
				if (value != null) value.owner = this;
			}
		}

		public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = sprite.bounds;
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
			}
		}
	}
}

