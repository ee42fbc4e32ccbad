/*
 * Holds inspector-assigned cursor textures for the different game screens; it contains no logic.
 */
using UnityEngine;

public class CursorPrefabData : MonoBehaviour
{
	public Texture2D  mainMenuCursor;
	public Texture2D  mapScreenCursor;
	public Texture2D  mapScreenHoverCursor;
	public Texture2D  characterSelectCursor;
	public Texture2D  pauseScreenCursor;
	public Texture2D  scoreScreenCursor;
}
