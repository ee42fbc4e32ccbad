// Stand-in for Unity's TextGenerator and UILineInfo: no text is laid out, so a generator holds no
// lines and no characters.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct UILineInfo
	{
		public int startCharIdx;
	}

	public class TextGenerator
	{
		private readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

		public IList<UILineInfo> lines
		{
			get { return m_Lines; }
		}

		public int lineCount
		{
			get { return m_Lines.Count; }
		}

		public int characterCount
		{
			get { return 0; }
		}

		public int fontSizeUsedForBestFit
		{
			get { return 0; }
		}
	}
}
