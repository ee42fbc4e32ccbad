/*
 * Describes a block of result codes by module and a half-open description interval, so callers can
 * test whether a Result falls inside it.
 */
using System;

namespace nn
{
    public class ErrorRange
    {
        internal ErrorRange(Int32 Module, Int32 DescriptionBegin, Int32 DescriptionEnd)
        {
            this.Module = Module;
            this.DescriptionBegin = DescriptionBegin;
            this.DescriptionEnd = DescriptionEnd;
        }

        public Int32 Module { get; private set; }
        public Int32 DescriptionBegin { get; private set; }
        public Int32 DescriptionEnd { get; private set; }

        public Boolean Includes(Result result)
        {
            if (result.GetModule() != this.Module)
            {
                return false;
            }
            Int32 description = result.GetDescription();
            // The end is exclusive: for (202, 140, 150), description 140 matches and 150 does not.
            // A different module fails before the description is read.
            return this.DescriptionBegin <= description && description < this.DescriptionEnd;
        }
    } // class ErrorRange
} // namespace nn
