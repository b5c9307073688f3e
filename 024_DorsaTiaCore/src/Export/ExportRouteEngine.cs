/*
 * Turns one route export request into file bytes plus an extension. It may first refine the input
 * route, then temporarily writes POI names into the route points. Serialization runs on a worker
 * thread, using the writer chosen by the profile's provider type. A refined route, when produced,
 * reaches only the navigator-style GPX branch; every other branch serializes the unrefined route.
 * Point names are restored from a snapshot in the finally block, so the name changes do not
 * outlive the call, whether it returns or throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.Core.Export;

/// <summary>
/// Headless ExportRouteEngine: exportiert eine GpxRoute gemäß Profil und liefert Dateiendung und Bytes des Ergebnisses.
/// Optional werden die Route per AutoRefine verfeinert und POI-Namen an die Routenpunkte angehängt.
/// </summary>
public static class ExportRouteEngine
{
    /// <summary>Exportiert die Route aus <paramref name="input"/> mit dem gegebenen Profil.</summary>
    public static async Task<ExportResult> ExportAsync(
        ExportProfile profile,
        RouteExportInput input,
        IRoadNameResolver? resolver = null,
        string? language = null,
        CancellationToken ct = default)
    {
        var route = input.Route;

        // Auto-Refine: Route verfeinern, sofern im Profil aktiviert und eine Route vorhanden ist.
        bool autoRefine = profile.IsAREnabled && route != null;
        // Stays null unless refinement runs; the GPX device branch below treats null as the signal
        // to fall back to via-point export.
        GpxRoute? refined = null;
        if (autoRefine)
        {
            int target = profile.AutoRefineTargetPoints;
            // Refinement aims at the profile's target point count, and the cancellation token is
            // passed on before any bytes are written.
            refined = await RouteRefiner.RefineAsync(route!, target, resolver,
                profile.IsRefineIgnoreHighwaysEnabled, language, ct);
        }

        // Computed once, before names are appended. Only the via-point and auto-refine GPX writers
        // receive this list; the other branches do not.
        IReadOnlyList<GpxWayPoint> embeddedPois = ExportPoiOptions.PoisToEmbed(profile, input.Pois);

        // POI-Namen an die Routenpunkte anhängen; die Originalnamen werden danach wiederhergestellt.
        bool appendPoi = profile.IsAppendPOINameToRoutePointsEnabled
                         && input.Pois != null && input.Pois.Count > 0;
        // Non-null exactly when names are appended. It then holds each modified route with a
        // snapshot of its point names, for restoration in the finally block.
        var appended = appendPoi
            ? new List<(GpxRoute, List<string>)>()
            : null;

        if (appended != null)
        {
            // Covers both the original and the refined route; a null refined route, or a route
            // without route points, is skipped by the check below.
            foreach (var exportRoute in new[] { route, refined })
            {
                if (exportRoute?.RoutePoints == null) continue;
                // The snapshot is taken by index and must be taken before AppendPoiNames rewrites
                // the names.
                appended.Add((exportRoute, exportRoute.RoutePoints.Select(p => p.Name).ToList()));
                ExportPoiOptions.AppendPoiNames(exportRoute, input.Pois);
            }
        }

        try
        {
            // Serialization is synchronous, so it runs on the thread pool; a cancelled token only
            // keeps the work from starting.
            byte[] content = await Task.Run(() =>
            {
                using var ms = new MemoryStream();
                switch (profile.ProviderType)
                {
                    case ExportRouteProviderType.GoogleMaps:
                        // Receives the original route even when a refined one exists; the fixed
                        // label becomes the heading above the route description.
                        GoogleMapsHtmlExporter.Export(ms, route!, profile.IsAutoReduceEnabled, "Details");
                        break;
                    case ExportRouteProviderType.DMDHub:
                    case ExportRouteProviderType.MRA:
                        ViaPointGpxExporter.Export(ms, route, ViaPointExportOptions.DmdMra, embeddedPois);
                        break;
                    case ExportRouteProviderType.GenericGPX:
                        ViaPointGpxExporter.Export(ms, route, ViaPointExportOptions.Standard, embeddedPois);
                        break;
                    case ExportRouteProviderType.BMWConnectedRideApp:
                    case ExportRouteProviderType.BMWConnectedRideNavigator:
                        // The split distance comes from the profile: for example, option 5 yields
                        // 50 km, and 0 means no splitting.
                        BmwConnectedRideExporter.Export(ms, route, profile.IsEmbedTrackIntoRouteEnabled, AutoSplitMinDistanceKm(profile));
                        break;
                    case ExportRouteProviderType.GarminOther:
                    case ExportRouteProviderType.GarminNavigator:
                    case ExportRouteProviderType.GarminXT:
                    case ExportRouteProviderType.GarminXT2:
                    case ExportRouteProviderType.BaseCamp:
                        // With a refined route, both the refined and the original route go to the
                        // auto-refine writer. Otherwise the original route is written as via
                        // points, with the shaping flag reused for three of the options.
                        if (refined != null)
                        {
                            AutoRefineGpxExporter.Export(ms, refined,
                                new AutoRefineExportOptions(profile.IsExportShapingPointsEnabled, profile.IsEmbedTrackIntoRouteEnabled, true),
                                route, embeddedPois);
                        }
                        else
                        {
                            bool shaping = profile.IsExportShapingPointsEnabled;
                            ViaPointGpxExporter.Export(ms, route,
                                new ViaPointExportOptions(shaping, shaping, true, false, shaping, profile.IsEmbedTrackIntoRouteEnabled),
                                embeddedPois);
                        }
                        break;
                    default:
                        // Any provider not listed above, including those mapped to xml, itn or
                        // json in ExtensionFor, uses the registry writer keyed by the profile's
                        // export format.
                        ExportFormatRegistry.GetWriter(profile.ExportRouteFormat, input, profile).Write(ms);
                        break;
                }
                // ToArray copies the written bytes, so the array stays valid after the stream is
                // disposed.
                return ms.ToArray();
            }, ct);

            return new ExportResult(ExtensionFor(profile), content);
        }
        finally
        {
            if (appended != null)
            {
                // Runs even when serialization throws or is cancelled, so appended names never
                // outlive the call.
                foreach (var saved in appended)  // Route + AutoRefine
                {
                    var exportRoute = saved.Item1;
                    var originalNames = saved.Item2;

                    // Bounded by both counts in case a point list changed length; a null original
                    // name comes back as an empty string.
                    for (int i = 0; i < originalNames.Count && i < exportRoute.RoutePoints.Count; i++)
                        exportRoute.RoutePoints[i].Name = originalNames[i] ?? "";
                }
            }
        }
    }

    /// <summary>
    /// Mindestabstand in km für das automatische Aufteilen des Tracks; 0 = kein Aufteilen.
    /// Ab Option 4 gilt (Option - 3) * 25 km.
    /// </summary>
    private static double AutoSplitMinDistanceKm(ExportProfile profile)
    {
        if (!profile.IsTrackAutoSplitEnabled) return 0;
        // Options below 4 mean no split; from 4 upward each step adds 25 km, so 4 gives 25 and 6
        // gives 75.
        return profile.TrackAutoSplitOption >= 4
            ? (profile.TrackAutoSplitOption - 3) * 25
            : 0;
    }

    /// <summary>Dateiendung des Exports anhand des Providers im Profil.</summary>
    private static string ExtensionFor(ExportProfile profile) => profile.ProviderType switch
    {
        ExportRouteProviderType.GoogleMaps => "html",
        ExportRouteProviderType.BMWBimmer => "xml",
        ExportRouteProviderType.TomTomITN => "itn",
        ExportRouteProviderType.JSON => "json",
        _ => "gpx"
    };
}
