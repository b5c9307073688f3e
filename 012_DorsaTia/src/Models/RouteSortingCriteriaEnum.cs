namespace DorsaTia.Models
{
    /// <summary>
    /// Sort keys of the route list.
    /// </summary>
    public enum RouteSortingCriteriaEnum
    {
        Name,
        DateTime,
        Distance,
        Duration
    }
}
