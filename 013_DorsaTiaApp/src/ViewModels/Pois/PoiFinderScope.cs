namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// The entry point that opened the "Find POIs" panel (<see cref="FindPoisAlongRouteViewModel"/>).
/// </summary>
public enum PoiFinderScope
{
    AlongRoute,
    AlongTrack,
    MapSection
}
