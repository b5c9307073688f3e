namespace DorsaTia.Models
{
    /// <summary>
    /// Sort keys of the track list.
    /// </summary>
    public enum TrackSortingCriteriaEnum
    {
        Name,
        DateTime,
        Distance,
        Duration,
        MaxElevation,
        TopSpeed
    }
}
