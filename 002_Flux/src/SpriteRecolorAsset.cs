/*
 * Data asset holding a texture and a list of recolour rules. Each rule maps a source colour to a
 * target colour, with spread and falloff values for hue and saturation.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteRecolorAsset : ScriptableObject
{
    [System.Serializable]
    public class RecolorTarget
    {
        public Color sourceColor = Color.white;
        public Color targetColor = Color.white;
        [Range(0, 1)]
        public float hueSpread = 0.1f;
        public float hueFalloff = 1;
        [Range(0, 1)]
        public float satSpread = 0.1f;
        public float satFalloff = 1;
    }

    public Texture2D texture;
    public List<RecolorTarget> recolors = new List<RecolorTarget>();
}
