/*
 * Looks up a sprite by name in an assigned array, by default after stripping folders and
 * extension, so Icons/coin.png matches a sprite named coin.
 */
using UnityEngine;

public class SpriteReferenceManager : MonoBehaviour
{
	public Sprite[] sprites;

	public SpriteReferenceManager()
	{

	}
	
	public Sprite FindSprite(string path, bool removeFolderNames = true)
	{
		string search = path;
		if(removeFolderNames)
		{
			search = System.IO.Path.GetFileNameWithoutExtension(path);
		}

		for(int i = 0; i < sprites.Length; i++)
		{
			if(sprites[i].name == search)
				return sprites[i];
		}

		return null;
	}
}
