/*
 * Sorts variables by short name in natural order, so that digit runs compare as numbers and "X9"
 * comes before "X10". Each name is split once into text and digit parts and cached in a table for
 * the comparer's lifetime. Dispose clears that table.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcDCP
{

    public class NaturalComparer : Comparer<Variable>, IDisposable
    {
        /// <summary>
        /// Cache from short name to its split parts, so each name is split only once per comparer.
        /// </summary>
        private Dictionary<string, string[]> table;
        private bool descending;

        public NaturalComparer(bool descending)
        {
            this.descending = descending;
            this.table = new Dictionary<string, string[]>();
        }

        public void Dispose()
        {
            table.Clear();
            table = null;
        }

        /// <summary>
        /// Compares split parts pairwise and returns at the first difference, with the sign flipped
        /// when descending. Example: "Tank9" splits to ["Tank","9",""] and "Tank10" to
        /// ["Tank","10",""], and 9 &lt; 10 gives -1.
        /// </summary>
        public override int Compare(Variable v1, Variable v2)
        {
            string x = v1.ShortName;
            string y = v2.ShortName;

            // Equal names return 0 without being split or cached.
            if (x == y)
                return 0;

            string[] x1, y1;

            if (!table.TryGetValue(x, out x1))
            {
                // The capture group keeps the digit runs in the result, and spaces are removed
                // first. A name that starts with digits yields an empty first part, so "10x" gives
                // ["", "10", "x"].
                x1 = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, x1);
            }

            if (!table.TryGetValue(y, out y1))
            {
                y1 = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, y1);
            }

            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                    return (descending ? -1 : 1) * PartCompare(x1[i], y1[i]);
            }

            // When all shared parts match, the name with more parts sorts first in ascending order
            // and last in descending order.
            if (y1.Length > x1.Length)
            {
                if (!descending)
                    return 1;
                else
                    return -1;

            }
            else if (x1.Length > y1.Length)
            {
                if (!descending)
                    return -1;
                else
                    return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Compares two parts as integers only when both parse as int. Otherwise, including digit
        /// runs too long for int, it uses a culture-aware string comparison.
        /// </summary>
        private static int PartCompare(string left, string right)
        {

            int x, y;
            if (!int.TryParse(left, out x))
            {
                return left.CompareTo(right);
            }

            if (!int.TryParse(right, out y))
            {
                return left.CompareTo(right);
            }

            return x.CompareTo(y);
        }

    }

}
