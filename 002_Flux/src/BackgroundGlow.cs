/*
 * Draws a glow box around each line of a UI Text by adding quads to the text's own vertex list.
 * ModifyVertices reads each line's start from the text's cachedTextGenerator and measures the
 * line's bounds from the character vertices already in the list, at six per character. It pads
 * that box by effectDistance and shifts it by effectOffset. It then appends either one quad with 0
 * to 1 coordinates in uv1, or, when glowSprite has borders, a 3 by 3 nine-slice grid of 54
 * vertices whose uv1 follows those borders. Every glow vertex uses the effect color, with its
 * alpha scaled by parentGraphic's alpha.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundGlow : ModifiedShadow
{
    /// <summary>
    /// Optional. When set, its color alpha multiplies the glow's alpha, so the glow fades along
    /// with this graphic. When null, the effect color's alpha is used as it is.
    /// </summary>
    public UnityEngine.UI.Graphic parentGraphic;
    /// <summary>
    /// Only its border and rect are read here, to place the slice lines in uv1. With no sprite, or
    /// with all four borders at zero, the plain single-quad glow is built instead.
    /// </summary>
    public Sprite glowSprite;
    /// <summary>
    /// Width in mesh units of the left and right border columns of the sliced glow. The plain quad
    /// does not use it.
    /// </summary>
    public float spriteBorderWidth;
    /// <summary>
    /// Height in mesh units of the bottom and top border rows of the sliced glow. The plain quad
    /// does not use it.
    /// </summary>
    public float spriteBorderHeight;
    /// <summary>
    /// Added to both edges of each glow box after padding, so it moves the box without changing its
    /// size. Example: an offset of (0, -3) lowers every line's glow by 3 units.
    /// </summary>
    public Vector2 effectOffset = Vector2.zero;

    /// <summary>
    /// Expects the text vertices at the front of verts, six per character in character order. Glow
    /// vertices for each line are appended at the end as soon as that line is measured. The indices
    /// c * 6 + v used to measure later lines therefore still land on text vertices.
    /// </summary>
    public override void ModifyVertices(List<UIVertex> verts)
    {
        // When IsActive() is false the list is returned untouched, so the text draws without glow.
        if (!IsActive())
            return;

        // Line data comes from Text.cachedTextGenerator, so any other Graphic type gets no glow at
        // all.
        if (graphic != null && graphic is UnityEngine.UI.Text)
        {
            var text = graphic as UnityEngine.UI.Text;
            // The generator's line starts and characterCount are turned into indices into verts at
            // six vertices per character, so it has to describe the same text the vertices were
            // built from.
            var cachedTextGenerator = text.cachedTextGenerator;
            var glowEffectColor = effectColor;
            // Example: an effect alpha of 0.5 with a parent alpha of 0.4 gives a glow alpha of
            // 0.2. The result is computed once and shared by every glow vertex of every line.
            if (parentGraphic != null)
                glowEffectColor.a *= parentGraphic.color.a;
            // Sprite.border holds the left, bottom, right and top border sizes, and one nonzero
            // side is enough to choose the nine-slice mesh. A sprite with all borders at zero is
            // treated the same as no sprite.
            bool useSprite = glowSprite != null && (glowSprite.border.x > 0f || glowSprite.border.y > 0f || glowSprite.border.z > 0f || glowSprite.border.w > 0f);
            // Reserves room for the glow up front: six vertices per line for a plain quad, or 54
            // (nine cells of six) per line when sliced. Example: three lines with a sliced sprite
            // add 162 to the current count.
            verts.Capacity = verts.Count + cachedTextGenerator.lineCount * (useSprite ? 6 * 9 : 6);
            // Lines are handled in order. A line with no measured characters is skipped without
            // affecting the others.
            for (int i = 0; i < cachedTextGenerator.lineCount; i++)
            {
                int startCharIdx = cachedTextGenerator.lines[i].startCharIdx;
                int endCharIdx = -1;
                // A line ends one index before the next line's start, and the final line ends at
                // the generator's last character. Example for the last line: with characterCount
                // 25 and a start of 18, endCharIdx is 24.
                if (i < cachedTextGenerator.lineCount - 1)
                {
                    endCharIdx = cachedTextGenerator.lines[i + 1].startCharIdx - 1;
                }
                else
                {
                    endCharIdx = cachedTextGenerator.characterCount - 1;
                }
                // The bounds start inverted so that the first measured vertex sets all four of
                // them.
                float minX = float.MaxValue;
                float maxX = float.MinValue;
                float minY = float.MaxValue;
                float maxY = float.MinValue;
                // The upper bound is exclusive, so endCharIdx itself is not measured. Example: a
                // line starting at 0 with the next at 10 gets endCharIdx 9 and measures characters
                // 0 to 8. If the range is empty, the bounds keep float.MaxValue and
                // float.MinValue and the line gets no glow.
                for (int c = startCharIdx; c < endCharIdx; c++)
                {
                    // Each character owns six consecutive vertices starting at c * 6, the two
                    // triangles of its quad, and all six are folded into the bounds.
                    for (int v = 0; v < 6; v++)
                    {
                        minX = Mathf.Min(minX, verts[(c * 6) + v].position.x);
                        maxX = Mathf.Max(maxX, verts[(c * 6) + v].position.x);
                        minY = Mathf.Min(minY, verts[(c * 6) + v].position.y);
                        maxY = Mathf.Max(maxY, verts[(c * 6) + v].position.y);
                    }
                }
                // Testing X alone is enough because each measured vertex updates both axes
                // together.
                if (minX > maxX)
                    continue;
                // Pads the box by effectDistance on each side, then shifts it by effectOffset.
                // Example: a line spanning x 10 to 50 and y 0 to 20, with distance (4, 2) and
                // offset (1, 0), becomes x 7 to 55 and y -2 to 22.
                minX -= effectDistance.x;
                maxX += effectDistance.x;

                minX += effectOffset.x;
                maxX += effectOffset.x;

                minY -= effectDistance.y;
                maxY += effectDistance.y;

                minY += effectOffset.y;
                maxY += effectOffset.y;
                // Both branches only append geometry; nothing already in verts is moved or
                // recolored.
                if (useSprite)
                {
                    // Texture coordinates of the slice lines, as fractions of the sprite rect.
                    // Example: a rect 64 wide with left and right borders of 16 gives u1 0.25 and
                    // u2 0.75.
                    float u0 = 0;
                    float u1 = glowSprite.border.x / glowSprite.rect.width;
                    float u2 = (glowSprite.rect.width - glowSprite.border.z) / glowSprite.rect.width;
                    float u3 = 1f;
                    float v0 = 0f;
                    // v runs from the bottom: v1 comes from the bottom border (border.y), and v2
                    // from the height minus the top border (border.w).
                    float v1 = glowSprite.border.y / glowSprite.rect.height;
                    float v2 = (glowSprite.rect.height - glowSprite.border.w) / glowSprite.rect.height;
                    float v3 = 1f;

                    // Mesh positions of the slice lines. x3 is the inner right edge and x2 the
                    // outer one, so x3 pairs with u2 and x2 with u3, while y0 to y3 run in order
                    // with v0 to v3.
                    float x0 = minX;
                    // The middle column spans x1 to x3, so it keeps a positive width only while
                    // the box is wider than twice spriteBorderWidth. The rows follow the same rule
                    // with spriteBorderHeight.
                    float x1 = minX + spriteBorderWidth;
                    float x3 = maxX - spriteBorderWidth;
                    float x2 = maxX;

                    float y0 = minY;
                    float y1 = minY + spriteBorderHeight;
                    float y2 = maxY - spriteBorderHeight;
                    float y3 = maxY;

                    #region WidgetMesh
                    
                    // Nine cells follow, bottom row first and left to right within a row. Each
                    // cell is two triangles: bottom-left, top-left, top-right, then top-right,
                    // bottom-right, bottom-left. uv0 stays (0, 0) throughout and the slice
                    // coordinate goes in uv1. This first cell is the bottom-left corner, x0 to x1
                    // by y0 to y1, mapped to u0 to u1 by v0 to v1.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v0)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v1)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });
                    // The second triangle starts again at the top-right corner, so the top-right
                    // and bottom-left corners each appear twice among a cell's six vertices.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v0)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v0)
                    });
                    // Bottom edge cell, x1 to x3 by y0 to y1. It stretches the sprite's bottom
                    // border strip between u1 and u2 across the line's width.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v0)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v0)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v0)
                    });
                    // Bottom-right corner, x3 to x2 by y0 to y1, mapped to u2 to u3.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v0)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v0)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y0, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v0)
                    });
                    // Left edge cell, x0 to x1 by y1 to y2, mapped to v1 to v2, so the sprite's
                    // left border stretches vertically.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v1)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v1)
                    });
                    // Center cell, x1 to x3 by y1 to y2. It takes the sprite's middle region, u1
                    // to u2 by v1 to v2, and stretches it both ways.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v1)
                    });
                    // Right edge cell, x3 to x2 by y1 to y2, mapped to u2 to u3.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y1, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v1)
                    });
                    // Top-left corner, x0 to x1 by y2 to y3, mapped to u0 to u1 by v2 to v3.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v3)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x0, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u0, v2)
                    });
                    // Top edge cell, x1 to x3 by y2 to y3, the counterpart of the bottom edge
                    // cell.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v3)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x1, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u1, v2)
                    });
                    // Top-right corner, x3 to x2 by y2 to y3, mapped to u2 to u3 by v2 to v3. Its
                    // last vertex is the 54th of the line, matching the capacity reserved above.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v3)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y3, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v3)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x2, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u3, v2)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(x3, y2, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(u2, v2)
                    });
                    
                    #endregion WidgetMesh
                    
                }
                else
                {
                    // Plain glow: one quad over the padded box, in the same corner order as the
                    // sliced cells. uv1 runs from 0 to 1 across the quad, so the whole coordinate
                    // range maps onto the box.
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(minX, minY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(0, 0)
                    });

                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(minX, maxY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(0, 1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(maxX, maxY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(1, 1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(maxX, maxY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(1, 1)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(maxX, minY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(1, 0)
                    });
                    verts.Add(new UIVertex()
                    {
                        color = glowEffectColor,
                        position = new Vector3(minX, minY, 0),
                        uv0 = new Vector2(0, 0),
                        uv1 = new Vector2(0, 0)
                    });    
                }
            }
        }
    }
}
