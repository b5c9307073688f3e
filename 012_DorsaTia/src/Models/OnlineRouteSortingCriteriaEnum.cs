namespace DorsaTia.Models
{
    /// <summary>
    /// Sort keys of the online route list.
    /// </summary>
    public enum OnlineRouteSortingCriteriaEnum
    {
        Name,
        Date,
        Distance,
        Duration,
        Difficulty,
        Curviness,
        Mountainousness,
        IsRoundTrip,
        IsMountainous
    }
}
