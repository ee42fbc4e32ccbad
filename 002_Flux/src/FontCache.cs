/*
 * On start, asks each listed font to render every character of a fixed string at its configured
 * size and style. Each font handles one character per frame, so the glyphs are already in the font
 * texture before text needs them.
 */
using UnityEngine;
using System.Collections;

public class FontCache : MonoBehaviour
{
    [System.Serializable]
    public class FontData
    {
        public Font font;
        public FontStyle style;
        public int size = 12;
    }

    private static readonly string PrecacheFontGlyphsString = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_+=~`[]{}|\\:;\"\'<>,.?/ ";

    public FontData[] fonts;

    private void Start()
    {
        for (var i = 0; i < fonts.Length; i++)
            StartCoroutine(PrecacheGlyphs(fonts[i]));
    }

    private IEnumerator PrecacheGlyphs(FontData data)
    {
        for (var i = 0; i < PrecacheFontGlyphsString.Length; i++)
        {
            data.font.RequestCharactersInTexture(PrecacheFontGlyphsString[i].ToString(), data.size, data.style);
            yield return null;
        }
    }
}
