namespace DorsaTia.Helpers
{
    /// <summary>
    /// Kind of swapping of elements
    /// </summary>
    public static class OrderHelper
    {
        /// <summary>
        /// After the call lhs &lt;= rhs; for example (5, 2) becomes (2, 5).
        /// </summary>
        public static void IntAscending(ref int lhs, ref int rhs)
        {
            if (lhs > rhs)
            {
                Swapper.Swap(ref lhs, ref rhs);
            }
        }
    }
}
