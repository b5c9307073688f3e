/*
 * Turns export targets and formats into display names by mapping each enum value to a localization
 * key and resolving that key through CoreLocalization.Tr. Values without a key fall back to the
 * enum's own name, so a new enum member still shows text before a key is added. The format table
 * is independent of ExportFormatRegistry.IsSupported, e.g. TomTomPlan has a label but no writer.
 */
using System.Collections.Generic;

namespace DorsaTia.Core.Export;

/// <summary>
/// Anzeigenamen für Export-Profile.
/// </summary>
public static class ExportLabels
{
    /// <summary>
    /// Holds keys only, not texts; the lookup runs on every call rather than being cached here.
    /// </summary>
    private static readonly Dictionary<ExportRouteTarget, string> TargetKeys = new()
    {
        [ExportRouteTarget.FileSystem] = "ExportTarget_FileSystem",
        [ExportRouteTarget.Device] = "ExportTarget_Device",
        [ExportRouteTarget.InstantSharing] = "ExportTarget_InstantSharing",
        [ExportRouteTarget.BaseCamp] = "ExportTarget_BaseCamp",
        [ExportRouteTarget.Cloud] = "ExportTarget_Cloud",
        [ExportRouteTarget.Application] = "ExportTarget_Application",
        [ExportRouteTarget.TomTomPlan] = "ExportTarget_TomTomPlan",
        [ExportRouteTarget.ScenicWebApp] = "ExportTarget_ScenicWebApp"
    };

    /// <summary>
    /// Any format missing from this table is shown by its enum name, e.g. "TdmGpx".
    /// </summary>
    private static readonly Dictionary<ExportRouteFormat, string> FormatKeys = new()
    {
        [ExportRouteFormat.AllPoints] = "ExportFormat_AllPoints",
        [ExportRouteFormat.ViaPoints] = "ExportFormat_ViaPoints",
        [ExportRouteFormat.MaxViaPoints] = "ExportFormat_MaxViaPoints",
        [ExportRouteFormat.BaseCampOptimizedRoute] = "ExportFormat_BaseCampOptimizedRoute",
        [ExportRouteFormat.BaseCampOptimizedRouteAutoRefine] = "ExportFormat_BaseCampOptimizedRouteAutoRefine",
        [ExportRouteFormat.Track] = "ExportFormat_Track",
        [ExportRouteFormat.ITN] = "ExportFormat_ITN",
        [ExportRouteFormat.WayPointList] = "ExportFormat_WayPointList",
        [ExportRouteFormat.TomTomPlan] = "ExportFormat_TomTomPlan",
        [ExportRouteFormat.BMWConnectedRide] = "ExportFormat_BMWConnectedRide",
        [ExportRouteFormat.BMWConnectedRideAutoRefine] = "ExportFormat_BMWConnectedRideAutoRefine",
        [ExportRouteFormat.BMWBimmerXML] = "ExportFormat_BMWBimmerXML",
        [ExportRouteFormat.JSON] = "ExportFormat_JSON",
        [ExportRouteFormat.GoogleMaps] = "ExportFormat_GoogleMaps",
        [ExportRouteFormat.Scenic] = "ExportFormat_Scenic",
        [ExportRouteFormat.TrackAutoSplit] = "ExportFormat_TrackAutoSplit",
        [ExportRouteFormat.BMWWptList] = "ExportFormat_BMWWptList",
        [ExportRouteFormat.BoschFlow] = "ExportFormat_BoschFlow",
        [ExportRouteFormat.DMDHubAutoRefine] = "ExportFormat_DMDHubAutoRefine",
        [ExportRouteFormat.TdmGpx] = "ExportFormat_TdmGpx"
    };

    /// <summary>
    /// TryGetValue avoids a KeyNotFoundException for targets without a key.
    /// </summary>
    public static string GetTargetName(ExportRouteTarget target) =>
        TargetKeys.TryGetValue(target, out var key)
            ? CoreLocalization.Tr(key)
            : target.ToString();

    public static string GetFormatName(ExportRouteFormat format) =>
        FormatKeys.TryGetValue(format, out var key)
            ? CoreLocalization.Tr(key)
            : format.ToString();
}
