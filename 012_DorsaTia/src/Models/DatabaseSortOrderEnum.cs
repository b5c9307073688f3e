namespace DorsaTia.Models
{
    /// <summary>
    /// How many database items are listed, and in which order.
    /// </summary>
    public enum DatabaseSortOrderEnum
    {
        All,
        AscendingTop10,
        DescendingTop10,
        AscendingTop100,
        DescendingTop100,
        AscendingTop1000,
        DescendingTop1000
    }
}
