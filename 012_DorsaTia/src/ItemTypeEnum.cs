namespace DorsaTia
{
    /// <summary>
    /// Which database items a job covers.
    /// </summary>
    public enum ItemTypeEnum
    {
        All,
        Tracks,
        Routes
    }
}
