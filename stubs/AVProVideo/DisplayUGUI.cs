// Stand-in for AVPro Video's DisplayUGUI (no renderer): the colour the video is shown with.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	public class DisplayUGUI : MonoBehaviour
	{
		public Color color = Color.white;
	}
}
