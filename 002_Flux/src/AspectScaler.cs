/*
 * Stretches a tk2d sprite's vertical scale with the screen aspect ratio relative to origRatio,
 * using the scale captured in Start as the base. In the editor it runs only when runInEditor is
 * set.
 */
using UnityEngine;

public class AspectScaler : MonoBehaviour
{
	public tk2dSprite sprite;

	public bool runInEditor;

	public float origRatio = 1.6f;

	private Vector3 origScale = Vector3.one;

	private void Start()
	{
		origScale = sprite.transform.localScale;
	}

	private void Update()
	{
		if (runInEditor || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 localScale = sprite.transform.localScale;
			// For 1920x1080 the aspect is 1.778, and with origRatio 1.6 the y scale becomes 1.111
			// times its original; x and z stay as they are.
			localScale.y = origScale.y * aspect / origRatio;
			sprite.transform.localScale = localScale;
		}
	}
}
