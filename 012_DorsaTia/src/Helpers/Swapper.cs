namespace DorsaTia.Helpers
{
    /// <summary>
    /// Swaps two values.
    /// </summary>
    public static class Swapper
    {
        /// <summary>
        /// Both arguments must be assignable variables; their values are exchanged in place.
        /// </summary>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }
    }
}
