/*
 * Describes an array variable: its element type and size, and its dimensions, each with inclusive
 * bounds. Count multiplies the dimension sizes, and DisplayType shows "ARRAY OF" with the element
 * type.
 */
using System.Collections.Generic;

namespace ProcDCP
{
    public class VariableArray : Variable
    {
        public VariableArray()
        {
            // Marks the instance through the TypeStatus field inherited from Variable.
            this.TypeStatus = "array";
        }
        public List<ArrayDimensions> Dimensions = new List<ArrayDimensions>();
        public string BaseType { get; set; }
        public int ElementSize { get; set; }
        public int Count
        {
            get
            {
                // Dimension sizes are multiplied, so [0..2] and [1..4] give 3 * 4 = 12.
                int cnt = 1;
                // With no dimensions the product stays 1.
                foreach (var di in Dimensions)
                {
                    cnt *= di.Size;
                }
                return cnt;
            }
        }

        public override string DisplayType
        {
            get
            {
                return "ARRAY OF " + this.BaseType;
            }
        }
    }

    public class ArrayDimensions
    {
        public int LoBound { get; set; }
        public int UpBound { get; set; }
        /// <summary>
        /// Bounds are inclusive, so LoBound 1 and UpBound 4 give 4.
        /// </summary>
        public int Size
        {
            get
            {
                return UpBound - LoBound + 1;
            }
        }
    }
}
