namespace DorsaTia
{
    /// <summary>
    /// The device family a POI export is meant for.
    /// </summary>
    public enum POITargetDeviceType
    {
        Undefined,
        None,
        Garmin,
        TomTom
    }
}
