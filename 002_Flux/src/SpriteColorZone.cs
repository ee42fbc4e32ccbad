/*
 * Tints players, enemies and the listed sprites with a color chosen by the tracked object's
 * horizontal position across this box collider. A tagged object touching the trigger starts a
 * blend. Update then maps its x from the box's minimum, which gives negativeColor, to its maximum,
 * which gives positiveColor, and applies the result each frame. When the object passes either
 * side, that end color is applied once and tracking stops until the next contact.
 */
using UnityEngine;
using Spine;

[RequireComponent(typeof(BoxCollider))]
public class SpriteColorZone : MonoBehaviour
{
    public string tagFilter = string.Empty;
    public Color positiveColor;
    public Color negativeColor;
    public string[] excludedSlots;
    public bool updateEnemies;
    public bool updatePlayers = true;

    public tk2dSprite[] sprites;

    private BoxCollider boxCollider;
    private bool updateInside = false;
    private Transform objectInside;

    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }

    public void OnTriggerEnter(Collider collider)
    {
        // Only one object is tracked at a time. Others are ignored until the current blend ends.
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    public void OnTriggerStay(Collider collider)
    {
        if (!updateInside && collider.gameObject.CompareTag(tagFilter))
        {
            StartBlend(collider.transform);
        }
    }

    /// Tell us we are updating the values until the color is fully transitioned or until the object exits the collider
    private void StartBlend(Transform obj)
    {
        updateInside = true;
        objectInside = obj;
    }

    void Update()
    {
        if (updateInside && objectInside != null)
        {
            Bounds b = boxCollider.bounds;
            // bl is the box's maximum corner and ur its minimum.
            Vector3 bl = b.max;
            Vector3 ur = b.min;

            Vector3 pos = objectInside.position;
            if (pos.x >= ur.x && pos.x <= bl.x)
            {
                // Example: a box spanning x 0 to 4 with the object at x 1 gives pct 0.25, a color
                // a quarter of the way from negativeColor to positiveColor.
                float pct = (pos.x - ur.x) / (bl.x - ur.x);
                UpdateColors(Color.Lerp(negativeColor, positiveColor, pct));
            }
            else
            {
                if (pos.x < ur.x)
                {
                    UpdateColors(negativeColor);
                }
                else
                {
                    UpdateColors(positiveColor);
                }

                updateInside = false;
            }
        }
    }

    private void UpdateColors(Color clr)
    {
        if (updatePlayers)
        {
            for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
            {
                // Every player and enemy listed on the blackboard is tinted, not only the tracked
                // object.
                UpdateSpine(AIBlackboard.Instance.Players[i].GetComponentInChildren<Spine.Unity.SkeletonAnimation>(), clr);
            }
        }
        if (updateEnemies)
        {
            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
            {
                UpdateSpine(AIBlackboard.Instance.Enemies[i].enemyAnimation.spineAnimation, clr);
            }
        }
        // Sprites take the same color, alpha included.
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = clr;
        }
    }

    private void UpdateSpine(Spine.Unity.SkeletonAnimation skeletonAnim, Color clr)
    {
        foreach (Slot slot in skeletonAnim.skeleton.Slots)
        {
            bool shouldUpdate = true;
            // Excluded slots are matched by exact slot name and keep their current color.
            for(int i = 0; i < excludedSlots.Length; i++)
            {
                if(slot.Data.Name == excludedSlots[i])
                {
                    shouldUpdate = false;
                }
            }
            if(shouldUpdate)
            {
                slot.R = clr.r;
                slot.G = clr.g;
                slot.B = clr.b;
                slot.A = clr.a;
            }
        }
    }
}
