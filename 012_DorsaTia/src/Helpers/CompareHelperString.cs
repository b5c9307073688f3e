/*
 * String comparer that delegates to String.CompareTo, a culture-sensitive comparison; a null x
 * throws.
 */
using System.Collections.Generic;

namespace DorsaTia.Helpers
{
    public class CompareHelperString : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return x.CompareTo(y);
        }
    }
}
