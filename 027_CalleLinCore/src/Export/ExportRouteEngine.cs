/*
 * Turns an export profile and route input into file bytes plus a file extension. If the profile
 * enables auto-refinement and a route is present, the route is first refined asynchronously. A
 * provider-specific exporter then writes into a memory stream inside a thread-pool task. Providers
 * not matched in the switch fall back to a writer that ExportFormatRegistry picks from the
 * profile's format. The extension depends only on the provider type, so any provider not listed in
 * ExtensionFor gets gpx.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalleLin.Core.Gpx;
using CalleLin.Core.Services;

namespace CalleLin.Core.Export;

public static class ExportRouteEngine
{
    public static async Task<ExportResult> ExportAsync(
        ExportProfile profile,
        RouteExportInput input,
        IRoadNameResolver? resolver = null,
        string? language = null,
        CancellationToken ct = default)
    {
        var route = input.Route;

        bool hasRoute = route != null;
        bool isAREnabled = profile.IsAREnabled;
        // Refinement runs only for a non-null route. Only the Garmin and BaseCamp branches below
        // use the refined result.
        bool runRefinement = isAREnabled && hasRoute;

        GpxRoute? refined = null;
        if (runRefinement)
        {
            int targetPoints = profile.AutoRefineTargetPoints;
            refined = await RouteRefiner.RefineAsync(
                route!,
                targetPoints,
                resolver,
                profile.IsRefineIgnoreHighwaysEnabled,
                language,
                ct);
        }

        // The synchronous exporters run through Task.Run so the caller is not blocked. The token
        // is only checked before the task starts, because none of the writers receives it.
        var bytes = await Task.Run(() =>
        {
            using var ms = new MemoryStream();
            switch (profile.ProviderType)
            {
                case ExportRouteProviderType.GoogleMaps:
                    GoogleMapsHtmlExporter.Export(ms, route!,
                        autoReduce: profile.IsAutoReduceEnabled,
                        detailsLabel: "Details");
                    break;

                case ExportRouteProviderType.DMDHub:
                case ExportRouteProviderType.MRA:
                    ViaPointGpxExporter.Export(ms, route!, ViaPointExportOptions.DmdMra);
                    break;

                case ExportRouteProviderType.GenericGPX:
                    ViaPointGpxExporter.Export(ms, route!, ViaPointExportOptions.Standard);
                    break;

                case ExportRouteProviderType.BMWConnectedRideApp:
                case ExportRouteProviderType.BMWConnectedRideNavigator:
                    BmwConnectedRideExporter.Export(ms, route!,
                        embedTrack: profile.IsEmbedTrackIntoRouteEnabled,
                        autoSplitMinDistanceKm: AutoSplitMinDistanceKm(profile));
                    break;

                case ExportRouteProviderType.GarminOther:
                case ExportRouteProviderType.GarminNavigator:
                case ExportRouteProviderType.GarminXT:
                case ExportRouteProviderType.GarminXT2:
                case ExportRouteProviderType.BaseCamp:
                    // When refinement produced a route, both the refined and the original routes
                    // are passed on. Otherwise the shaping-point setting switches per-point route
                    // extensions, per-point track extensions and shaping points on or off
                    // together.
                    if (refined != null)
                    {
                        AutoRefineGpxExporter.Export(ms, refined,
                            new AutoRefineExportOptions(
                                profile.IsExportShapingPointsEnabled,
                                profile.IsEmbedTrackIntoRouteEnabled,
                                true), route!);
                    }
                    else
                    {
                        bool shaping = profile.IsExportShapingPointsEnabled;
                        ViaPointGpxExporter.Export(ms, route!,
                            new ViaPointExportOptions(
                                WritePerPointRouteExtensions: shaping,
                                WritePerPointTrackExtensions: shaping,
                                WriteRouteExtensions: true,
                                WriteTrackExtensions: false,
                                WriteShapingPoints: shaping,
                                EmbedTrack: profile.IsEmbedTrackIntoRouteEnabled));
                    }
                    break;

                default:
                    // For the default case the registry writer fills the stream, and the method
                    // returns its bytes from here.
                    var writer = ExportFormatRegistry.GetWriter(profile.ExportRouteFormat, input, profile);
                    writer.Write(ms);
                    return ms.ToArray();
            }
            return ms.ToArray();
        }, ct);

        string ext = ExtensionFor(profile);
        return new ExportResult(ext, bytes);
    }

    /// <summary>
    /// Maps TrackAutoSplitOption to a minimum split distance in km. Options 4 and above give steps
    /// of 25 km: 4 gives 25, 5 gives 50 and 6 gives 75. Options below 4, or a disabled split, give
    /// 0.
    /// </summary>
    private static double AutoSplitMinDistanceKm(ExportProfile profile)
    {
        if (!profile.IsTrackAutoSplitEnabled)
            return 0d;
        return profile.TrackAutoSplitOption >= 4
            ? (profile.TrackAutoSplitOption - 3) * 25
            : 0;
    }

    /// <summary>
    /// Only these four providers get a non-gpx extension.
    /// </summary>
    private static string ExtensionFor(ExportProfile profile) => profile.ProviderType switch
    {
        ExportRouteProviderType.GoogleMaps => "html",
        ExportRouteProviderType.BMWBimmer => "xml",
        ExportRouteProviderType.TomTomITN => "itn",
        ExportRouteProviderType.JSON => "json",
        _ => "gpx"
    };
}
