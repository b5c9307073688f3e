namespace DorsaTia.Data;

/// <summary>
/// The restore uses these values to pick the attachment folder and table for tracks, routes and
/// POIs.
/// </summary>
public enum DatabaseFileKind
{
  Track,
  Route,
  POI,
}

/// <summary>
/// Art eines Eintrags: Track, Route, POI.
/// </summary>
public enum GpxItemType
{
  Track,
  Route,
  POI,
}
