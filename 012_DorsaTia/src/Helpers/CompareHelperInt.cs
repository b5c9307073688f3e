/*
 * Integer comparer that gives ascending natural order through Int32.CompareTo.
 */
using System.Collections.Generic;

namespace DorsaTia.Helpers
{
    public class CompareHelperInt : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            return x.CompareTo(y);
        }
    }
}
