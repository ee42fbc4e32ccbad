using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    ///   <para>Abstract class for grouping vertical or horizontal layouts.</para>
    /// </summary>
    public abstract class ReverseHorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Same fields as uGUI's layout group; children are walked from last to first, so the last
        /// child sits at the top.
        /// </summary>
        [UnityEngine.SerializeField] protected float m_Spacing = 0;
        [UnityEngine.SerializeField] protected bool m_ChildForceExpandWidth = true;
        [UnityEngine.SerializeField] protected bool m_ChildForceExpandHeight = true;

        /// <summary>
        ///   <para>The spacing to use between layout elements in the layout group.</para>
        /// </summary>
        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

        /// <summary>
        ///   <para>Whether to force the children to expand to fill additional available horizontal space.</para>
        /// </summary>
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { SetProperty(ref m_ChildForceExpandWidth, value); } }
        /// <summary>
        ///   <para>Whether to force the children to expand to fill additional available vertical space.</para>
        /// </summary>
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }

        /// <summary>
        /// Calculate the layout element properties for this layout element along the given axis.
        /// </summary>
        /// <param name="axis">The axis to calculate for. 0 is horizontal and 1 is vertical.</param>
        /// <param name="isVertical">Is this group a vertical group?</param>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            // Both padding sides on this axis, e.g. left 10 plus right 5 gives 15.
            float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
            
            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0;
            
            // True when this axis crosses the stacking direction: for a vertical group that is
            // axis 0. There the group takes the largest child; along the stacking axis sizes add
            // up.
            bool alongOtherAxis = (isVertical ^ (axis == 1));

            for(int i = rectChildren.Count - 1; i >= 0; i--)
            {
                RectTransform child = rectChildren[i];
                float min = LayoutUtility.GetMinSize(child, axis);
                float preferred = LayoutUtility.GetPreferredSize(child, axis);
                float flexible = LayoutUtility.GetFlexibleSize(child, axis);
                // Force-expand gives each child at least flexibility 1 so spare space is shared.
                if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                    flexible = Mathf.Max(flexible, 1);
                
                if (alongOtherAxis)
                {
                    // Padding is added to each child before taking the maximum, so the widest
                    // child plus padding decides.
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    // Spacing is added after every child, one gap too many, which is taken off
                    // below.
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;

                    // Increment flexible size with element's flexible size.
                    totalFlexible += flexible;
                }
            }

            // Removes the extra trailing gap, e.g. three children with spacing 4 leave two gaps of
            // 8 in total. Skipped when empty, so the total never drops below padding.
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            // Keeps preferred from falling below min.
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>
        /// Set the positions and sizes of the child layout elements for the given axis.
        /// </summary>
        /// <param name="axis">The axis to handle. 0 is horizontal and 1 is vertical.</param>
        /// <param name="isVertical">Is this group a vertical group?</param>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            // Current size of this group on the axis, padding included.
            float size = rectTransform.rect.size[axis];
            bool alongOtherAxis = (isVertical ^ (axis == 1));

            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int i = rectChildren.Count - 1; i >= 0; i--)
                {
                    RectTransform child = rectChildren[i];
                    float min = LayoutUtility.GetMinSize(child, axis);
                    float preferred = LayoutUtility.GetPreferredSize(child, axis);
                    float flexible = LayoutUtility.GetFlexibleSize(child, axis);
                    if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                        flexible = Mathf.Max(flexible, 1);
                    
                    // Clamps the inner size between the child's min and, for flexible children,
                    // the full size, otherwise its preferred size.
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace);
                    SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                }
            }
            else
            {
                float pos = (axis == 0 ? padding.left : padding.top);
                // With nothing flexible and room to spare, the whole block is offset by the child
                // alignment instead of starting at the padding.
                if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

                float minMaxLerp = 0;
                // Fraction of the way from total min to total preferred, e.g. min 100, preferred
                // 200, size 150 gives 0.5. Skipped when equal to avoid dividing by zero.
                if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                    minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

                float extraFlexibleSpace = 0;
                // Space past preferred is shared per flexible unit, e.g. 60 extra over 3 units
                // gives each unit 20.
                if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
                    extraFlexibleSpace = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);
                
                // Reverse order: the last child is placed at the start position, at the top for a
                // vertical group.
                for (int i = rectChildren.Count - 1; i >= 0; i--)
                {
                    RectTransform child = rectChildren[i];
                    float min = LayoutUtility.GetMinSize(child, axis);
                    float preferred = LayoutUtility.GetPreferredSize(child, axis);
                    float flexible = LayoutUtility.GetFlexibleSize(child, axis);
                    if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                        flexible = Mathf.Max(flexible, 1);
                    
                    float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                    childSize += flexible * extraFlexibleSpace;
                    
                    SetChildAlongAxis(child, axis, pos, childSize);
                    // Each child moves the position forward by its size plus spacing.
                    pos += childSize + spacing;
                }
            }
        }
    }
}
