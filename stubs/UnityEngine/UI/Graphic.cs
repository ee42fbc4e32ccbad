// Stand-in for Unity's Graphic and MaskableGraphic (nothing is drawn): colour and material are
// held as set; mesh population is there for the subclasses that override it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;

		[SerializeField]
		private Material m_Material;
		private static Material s_DefaultMaterial;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get
			{
				// With none set, a graphic draws with the shared default material, as in Unity.
				if (m_Material != null)
					return m_Material;
				if (!s_DefaultMaterial)
					s_DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
				return s_DefaultMaterial;
			}
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		/// <summary>Only the drawn colour fades; color itself is not changed, and nothing is drawn.</summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
		}

		/// <summary>Drawing is not done, so there is nothing to rebuild.</summary>
		public virtual void SetMaterialDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetLayoutDirty()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
