using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Core.Gpx;
using DorsaTia.CustomControls;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Offline;
using DorsaTia.Routing;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
  /// <summary>
  /// Decides before a route is calculated whether the installed offline package covers every waypoint.
  /// If it does not, the route is drawn crow-flies, the uncovered places are named in a warning and, where a
  /// single region would help, its download is offered. Declined offers are remembered per region for the session.
  /// </summary>
  public static class OfflineRoutingGate
  {
    /// <summary>
    /// Fewer than two usable points, no package, full coverage, or unmeasurable coverage all mean
    /// Calculate. CrowFlies is returned only for measured gaps. Any exception also falls back to
    /// Calculate.
    /// </summary>
    public static async Task<OfflineRoutingDecision> EvaluateAsync(RouteViewModel route)
    {
      if (route == null || route.RoutePoints == null || route.RoutePoints.Count < 2)
        return OfflineRoutingDecision.Calculate;

      try
      {
        var points = route.RoutePoints.Where(p => p != null && p.RoutePoint != null)
                                      .Select(p => p.RoutePoint).ToList();
        if (points.Count < 2)
          return OfflineRoutingDecision.Calculate;

        // Package choice runs off the UI thread.
        var choice = await Task.Run(() => RoutingProviderValhalla.ChoosePackage(points)).ConfigureAwait(true);
        if (choice == null)
          return OfflineRoutingDecision.Calculate;   // no chainable package at all - normal path

        if (choice.CoversAllWayPoints)
          return OfflineRoutingDecision.Calculate;

        if (!choice.CoverageIsMeasured)
          return OfflineRoutingDecision.Calculate;   // coverage cannot be tested - leave it to the normal path

        // Indices in UncoveredWayPoints refer to the filtered point list. DescribeUncovered
        // rebuilds the same filter, so the positions line up.
        var uncovered = DescribeUncovered(route, choice);

        // Offline: no download offer, but the reason is still shown.
        if (MainViewModel.Current?.IsOfflineModeActive == true)
        {
          AddWarning(route, string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Resources.Routing_OfflineCrowFliesNoInternet,
            OfflineRoutingCoverage.Join(uncovered)));
          return OfflineRoutingDecision.CrowFlies;
        }

        // This path always ends in CrowFlies, whatever the user answers, because a started
        // download cannot route this calculation.
        await OfferDownloadAsync(route, points, uncovered).ConfigureAwait(true);
        return OfflineRoutingDecision.CrowFlies;
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"OfflineRoutingGate.EvaluateAsync failed: {ex}", "Error");
        return OfflineRoutingDecision.Calculate;         // never let the gate block routing
      }
    }

    #region Gap description

    /// <summary>Find every waypoint the chosen package does not cover.</summary>
    private static List<OfflineWaypoint> DescribeUncovered(RouteViewModel route, RoutingProviderValhalla.OfflinePackageChoice choice)
    {
      var result = new List<OfflineWaypoint>();
      var waypoints = route.RoutePoints.Where(p => p != null && p.RoutePoint != null).ToList();

      // Out-of-range indices are skipped rather than thrown, so a stale choice produces a shorter
      // list instead of failing.
      foreach (int index in choice.UncoveredWayPoints)
      {
        if (index < 0 || index >= waypoints.Count)
          continue;

        var waypoint = waypoints[index];
        result.Add(OfflineRoutingCoverage.FromRoutePoint(waypoint.Number, waypoint.Name, waypoint.Latitude, waypoint.Longitude));
      }

      return result;
    }

    #endregion

    #region Offer + download

    /// <summary>
    /// Names the places that lack map and, if a single region covering the whole route is neither installed
    /// nor downloading, asks the user whether to download it.
    /// </summary>
    private static async Task OfferDownloadAsync(RouteViewModel route, IReadOnlyList<GpxRoutePoint> points, List<OfflineWaypoint> uncovered)
    {
      var offlineMaps = MainViewModel.Current?.SettingsViewModel?.OfflineMaps;   // null when there is no viewmodel

      // Give the remote region catalogue up to 5 s; otherwise the bundled boundary file is used.
      if (offlineMaps != null)
      {
        try
        {
          var catalog = offlineMaps.EnsureRemoteCatalogReadyAsync(forceRetry: false);
          // The catalogue task is not cancelled on timeout. It keeps running, and this call
          // continues with whatever region bounds are already loaded.
          if (await Task.WhenAny(catalog, Task.Delay(TimeSpan.FromSeconds(5))).ConfigureAwait(true) != catalog)
          {
            Trace.WriteLine("OfflineRoutingGate: Der Regionskatalog war nicht rechtzeitig da - der Vorschlag benutzt die mitgelieferte Grenzdatei.", "Warning");
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine("OfflineRoutingGate: Katalog nicht holbar: " + ex.Message, "Warning");
        }
      }

      var regionIds = FindRegionsCovering(points);

      // Pick the first region that is neither downloading nor already installed with routing data.
      string toDownload = null;
      string downloading = null;
      string reachable = null;
      var declared = OfflineMapsConfiguration.Load();
      // Order matters. A running download stops the search at once. Installed regions with routing
      // data are skipped, but the first one is remembered for the warning. The first remaining
      // region is offered.
      foreach (var candidate in regionIds)
      {
        if (offlineMaps != null && offlineMaps.IsRegionDownloading(candidate))
        {
          downloading = candidate;
          break;
        }

        var status = OfflineRegionInfo.StatusOf(declared, candidate, isDownloading: false);
        if (OfflineRegionInfo.HasRoutingData(candidate))
        {
          // Installed with routing data, yet the route is still not covered: not offered again.
          Trace.WriteLine($"OfflineRoutingGate: '{candidate}' umschliesst alle Wegpunkte, hat aber " +
                          $"bereits Routingdaten (Regionszustand {status}) - wird NICHT angeboten.", "Info");
          if (reachable == null)
            reachable = candidate;
          continue;
        }

        toDownload = candidate;
        break;
      }

      // This warning can appear together with the download-running or no-single-region warnings
      // below.
      if (reachable != null)
      {
        // The installed region encloses every waypoint but does not route; name it explicitly.
        AddWarning(route, string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          Resources.Routing_OfflineRegionInstalledButInsufficient,
          OfflineRegionInfo.DisplayNameOf(MainViewModel.Current, reachable),
          OfflineRoutingCoverage.Join(uncovered)));
      }

      if (!string.IsNullOrEmpty(downloading))
      {
        // A download is already running; say so instead of queueing a second one.
        AddWarning(route, string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          Resources.Routing_OfflineCrowFliesDownloadRunning,
          OfflineRegionInfo.DisplayNameOf(MainViewModel.Current, downloading)));
        return;
      }

      if (string.IsNullOrEmpty(toDownload))
      {
        // No single region to download covers the whole route: name the places (unless an installed
        // region was already named above) and explain why no download is offered.
        if (reachable == null)
        {
          AddWarning(route, string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Resources.Routing_OfflineCrowFliesNoSingleRegion,
            OfflineRoutingCoverage.Join(uncovered)));
        }

        // The explanation is added even when an installed region was named, so the user always
        // sees why nothing is offered.
        AddWarning(route, Resources.Routing_OfflineCrowFliesWhyTwoRegions);
        return;
      }

      var name = OfflineRegionInfo.DisplayNameOf(MainViewModel.Current, toDownload);

      // Once the user declines, remembering the answer keeps a recalculation from re-asking every time.
      if (declinedRegions.Contains(toDownload))
      {
        AddWarning(route, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_OfflineCrowFliesOfferDeclined, name));
        return;
      }

      // Without the offline maps viewmodel there is nothing to download with.
      if (offlineMaps == null)
      {
        AddWarning(route, string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          Resources.Routing_OfflineCrowFliesNoInternet,
          OfflineRoutingCoverage.Join(uncovered)));
        return;
      }

      var size = ViewModels.OfflineMapItemViewModel.FormatSize(offlineMaps.ApproxRegionSizeBytes(toDownload));

      bool crossBorder = OfflineRegionInfo.IsCrossBorder(toDownload);
      var message = string.Format(
        System.Globalization.CultureInfo.CurrentCulture,
        Resources.Routing_OfflineOfferDownload,
        OfflineRoutingCoverage.Join(uncovered),
        name,
        size);

      if (crossBorder)
        message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_OfflineOfferDownloadCrossBorder, OfflineRoutingCoverage.Join(uncovered), name, size);

      var answer = MessageBoxEx.Show(message, Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question);

      if (answer != MessageBoxResult.Yes)
      {
        declinedRegions.Add(toDownload);
        AddWarning(route, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_OfflineCrowFliesOfferDeclined, name));
        return;
      }

      // Fire-and-forget; the download page shows the progress.
      offlineMaps.DownloadRegionFromMapAsync(toDownload);

      AddWarning(route, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_OfflineCrowFliesDownloadStarted, name));
      await System.Threading.Tasks.Task.CompletedTask.ConfigureAwait(true);
    }

    /// <summary>In file order; see <see cref="OfflineCoverageBounds.RegionsCoveringAll"/> for the tiering.</summary>
    private static List<string> FindRegionsCovering(IReadOnlyList<GpxRoutePoint> points)
    {
      var bounds = OfflineRegionInfo.Bounds;
      if (bounds == null || bounds.Count == 0 || points == null)
        return new List<string>();

      // Note the argument order: longitude first, then latitude. Null points are skipped.
      var waypoints = new List<OfflineCoverageBounds.GeoPoint>(points.Count);
      foreach (var point in points)
      {
        if (point == null)
          continue;
        waypoints.Add(new OfflineCoverageBounds.GeoPoint(point.Longitude, point.Latitude));
      }

      return OfflineCoverageBounds.RegionsCoveringAll(bounds, waypoints, OfflineRegionInfo.IsCrossBorder);
    }

    #endregion

    private static void AddWarning(RouteViewModel route, string text)
    {
      try
      {
        // All route warnings attach to the first non-null point. A route with no such point
        // silently gets none, and failures are only logged.
        var first = route.RoutePoints.FirstOrDefault(p => p != null);
        if (first == null)
          return;

        first.AddWarning(text, Resources.Routing_OfflineCrowFliesHint);
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"OfflineRoutingGate.AddWarning failed: {ex}", "Warning");
      }
    }

    /// <summary>Regions whose download the user declined in this session.</summary>
    private static readonly HashSet<string> declinedRegions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  }
}
