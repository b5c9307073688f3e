namespace DorsaTia.Models
{
    /// <summary>
    /// How POIs are drawn on the map.
    /// </summary>
    public enum POIDisplayTypeEnum
    {
        Standard,
        Small,
        Large,
        NamedFlag
    }
}
