namespace DorsaTia.Core.Models
{
    /// <summary>
    /// Details see StaticMap 
    /// </summary>
    public enum MapCachingModeEnum
    {
        NoCaching,
        WhenTileIsRequested,
        FullBackgroundCaching
    }
}
