/*
 * Implements the prompt controller with tk2d sprites and text meshes, applying text and colour to
 * every element of each array.
 */
using UnityEngine;

/// <summary>
/// tk2d-specific implementation of the prompt controller
/// </summary>

public class tk2dPromptController : PromptController
{
    public tk2dSprite[] sprites;
    public tk2dTextMesh[] texts;

    public override int SpriteCount
    {
        get { return sprites.Length; }        
    }

    public override void SetSprite( int index, string spriteId )
    {
        // Looks up the sprite by name in that sprite's own collection; index must be below
        // SpriteCount.
        sprites[index].SetSprite(sprites[index].GetSpriteIdByName(spriteId));
    }

    public override void SetText( string message )
    {
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].text = message;
        }
    }

    public override void SetColor( Color clr )
    {
        for (int i = 0; i < sprites.Length; ++i)
        {
            sprites[i].color = clr;
        }

        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].color = clr;
        }
    }
}
