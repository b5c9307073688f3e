namespace DorsaTia.App.Services;

/// <summary>
/// Kind of an item of the offline setup.
/// </summary>
public enum OfflineSetupItemKind
{
    /// <summary>Map region.</summary>
    Region,

    /// <summary>World map.</summary>
    WorldMap,

    /// <summary>Curvy data.</summary>
    CurvyData,

    /// <summary>Elevation data.</summary>
    ElevationData,

    /// <summary>Hillshade terrain data.</summary>
    HillshadeData,
}
