/*
 * Natural-order string comparison. Spaces are dropped, and each string is split into alternating
 * text and digit runs. The runs are then compared pair by pair: digit runs as numbers, text runs
 * culture-aware. So "item9" sorts before "item10".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RennoVio.Controls
{
    public class OrdinalStringComparer : IComparer<string>
    {
        /// <summary>
        /// The default constructor compares text runs ignoring case.
        /// </summary>
        public OrdinalStringComparer() : this(true)
        {
        }

        private bool _ignoreCase = true;
        public OrdinalStringComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        public int Compare(string x, string y)
        {
            // Null sorts before any string, and two nulls are equal.
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }
            StringComparison comparer = _ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

            // The capture group keeps digit runs in the result, so "a10" splits into "a", "10" and
            // a trailing empty string.
            string[] partsx = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
            string[] partsy = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
            int res = 0;
            for (int i = 0; res == 0 && i < partsx.Length; i++)
            {
                // x still has a part past the end of y's parts, so x sorts after y.
                if (partsy.Length <= i)
                {
                    res = 1;
                    continue;
                }
                int ix = -1;
                int iy = -1;
                if (Int32.TryParse(partsx[i], out ix))
                {
                    if (Int32.TryParse(partsy[i], out iy))
                    {
                        // The result is the raw difference, not -1, 0 or 1: 10 against 9 gives 1,
                        // placing x after y.
                        res = ix - iy;
                    }
                    else
                    {
                        // A digit run in x against a text run in y puts x after y.
                        res = 1;
                    }
                }
                else
                {
                    res = string.Compare(partsx[i], partsy[i], comparer);
                }
            }
            // When all of x's parts are equal, a y with more parts sorts after it.
            if (res == 0 && partsx.Length < partsy.Length)
            {
                res = -1;
            }
            return res;
        }
    }
}
