namespace DorsaTia.Models
{
    /// <summary>
    /// Sort keys of the online track list.
    /// </summary>
    public enum OnlineTrackSortingCriteriaEnum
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
