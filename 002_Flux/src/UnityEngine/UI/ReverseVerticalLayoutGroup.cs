using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Vertical version of the reversed layout: children stack from last to first.
    /// </summary>
    [AddComponentMenu("Layout/Reverse Vertical Layout Group")]
    /// <summary>
    ///  A layout controller that puts all the Layout child controllers into a single vertical column.
    /// </summary>
    /// <remarks>
    ///   <para>This component will attempt to control the child controllers size and position to fit into a vertical single column.</para>
    /// </remarks>
    public class ReverseVerticalLayoutGroup : ReverseHorizontalOrVerticalLayoutGroup
    {
        protected ReverseVerticalLayoutGroup()
        {}

        /// <summary>
        /// Called by the layout system to calculate the horizontal lay out size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            // The base call collects rectChildren, which every later pass depends on, so it must
            // stay first.
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        /// <summary>
        /// Called by the layout system to calculate the vertical lay out size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            // Vertical inputs are calculated after horizontal, as the layout system calls them in
            // that order.
            CalcAlongAxis(1, true);
        }

        /// <summary>
        /// Called by the layout system.
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        /// <summary>
        /// Called by the layout system.
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }
}
