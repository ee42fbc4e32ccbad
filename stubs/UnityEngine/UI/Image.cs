// Stand-in for Unity's UI Image and RawImage (nothing is drawn): sprite, texture and settings are
// held as set.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		private Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		/// <summary>Shown instead of sprite while set.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		/// <summary>Sizes the rect to the shown sprite's pixel size.</summary>
		public void SetNativeSize()
		{
			var shown = overrideSprite;
			if (shown != null && rectTransform != null)
				rectTransform.sizeDelta = new Vector2(shown.rect.width, shown.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		private Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}

		/// <summary>Sizes the rect to the texture's pixel size.</summary>
		public void SetNativeSize()
		{
			if (m_Texture != null && rectTransform != null)
				rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
		}
	}
}
