/*
 * Picks one recolor at Start and assigns both of its hue textures to spriteRecolor.
 */
using UnityEngine;

public class SetRandomRecolor : MonoBehaviour {
	public SpriteRecolor spriteRecolor;
	public bool allowNoRecolor = true;
	
	public RecolorReplacement[] recolorReplacements;
	
	void Start () {
		if(recolorReplacements.Length > 0) {		
			// Integer Random.Range excludes the upper bound, so with three replacements and
			// allowNoRecolor the index is 0 to 3, and 3 turns recoloring off.
			int selectedIdx = Random.Range(0, recolorReplacements.Length + (allowNoRecolor ? 1 : 0));
			
			if(selectedIdx < recolorReplacements.Length) {
				spriteRecolor.hueTexture = recolorReplacements[selectedIdx].hueTexture;
				spriteRecolor.hueTexture2 = recolorReplacements[selectedIdx].hueTexture2;
			} else {
				spriteRecolor.enabled = false;
			}
		}
	}
	
	[System.Serializable]
	public class RecolorReplacement {
		public Texture2D hueTexture;
		public Texture2D hueTexture2;
	}
}
