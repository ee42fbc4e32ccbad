// Stand-in for 2D Toolkit's tk2dTextMesh and tk2dFontData (no renderer): the text and how it would be drawn.
using UnityEngine;

public class tk2dFontData : MonoBehaviour
{
}

public class tk2dTextMesh : MonoBehaviour
{
	public tk2dFontData font;
	public string text = "";
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public TextAnchor anchor = TextAnchor.LowerLeft;
	public int maxChars = 16;
}
