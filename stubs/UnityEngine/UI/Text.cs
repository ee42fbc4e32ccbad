// Stand-in for Unity's UI Text (no font rendering or text layout): the string and text settings are
// held as set; the text generator holds no lines and the preferred sizes are 0.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		private string m_Text = string.Empty;

		[SerializeField]
		private Font m_Font;

		[SerializeField]
		private int m_FontSize = 14;

		[SerializeField]
		private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		[SerializeField]
		private int m_ResizeTextMaxSize = 40;

		private readonly TextGenerator m_TextCache = new TextGenerator();

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; }
		}

		public int resizeTextMaxSize
		{
			get { return m_ResizeTextMaxSize; }
			set { m_ResizeTextMaxSize = value; }
		}

		public TextGenerator cachedTextGenerator
		{
			get { return m_TextCache; }
		}

		public virtual float preferredWidth
		{
			get { return 0f; }
		}

		public virtual float preferredHeight
		{
			get { return 0f; }
		}

		/// <summary>The pivot of an anchor: x 0, 0.5 or 1 from left to right, y 1, 0.5 or 0 from upper to lower.</summary>
		public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			return new Vector2(((int)anchor % 3) * 0.5f, 1f - ((int)anchor / 3) * 0.5f);
		}
	}
}
