/*
 * Turns tracks into routes and routes into tracks, merges checked tracks, and takes routes in from
 * AI, round-trip, quick-route and map-edit sources. Every new GpxTrack or GpxRoute is wrapped in a
 * RouteItemViewModel, coloured by NextTrackColor or NextRouteColor, added to TrackList or
 * RoutesList, and reported through a localized StatusText. Two-point routing asks the selected
 * routing provider and falls back to a route of two via points when nothing usable comes back.
 * Inserting a waypoint first removes the calculated points of the nearest leg, then rebuilds the
 * item and recalculates the affected legs. The rest covers the clipboard statistics, the recent
 * files kept in the settings store, and view toggles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Api.AzureMaps;
using DorsaTia.Api.GraphHopper;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Services;
using DorsaTia.GarminExport;
using DorsaTia.GPIWriterReader;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Builds one new track holding the segments of every checked track, in list order; the checked
    /// tracks stay in the list.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannTracksZusammenfuehren))]
    private void MergeCheckedTracks()
    {
        var ausgewaehlt = TrackList.Items
            .Where(t => t.IsSelected && t.SourceTrack is not null)
            .ToList();
        // Even when the command runs, fewer than two checked tracks with a source track only sets
        // the status text and creates nothing.
        if (ausgewaehlt.Count < 2)
        {
            StatusText = Loc.Instance["Mvm_CheckAtLeastTwoTracks"];
            return;
        }

        // The name carries the number of merged tracks, so three checked tracks give "Merged (3
        // Tracks)".
        var merged = new GpxTrack { Name = $"Merged ({ausgewaehlt.Count} Tracks)" };
        foreach (var src in ausgewaehlt)
            foreach (var seg in src.SourceTrack!.Segments)
                merged.Segments.Add(seg);

        var newItem = new RouteItemViewModel(merged) { ColorHex = NextTrackColor() };
        TrackList.Items.Add(newItem);
        StatusText = string.Format(
            Loc.Instance["Mvm_TracksMerged"],
            ausgewaehlt.Count);
    }

    // Track oder Route duplizieren
    [RelayCommand(CanExecute = nameof(KannKopieren))]
    private void CopyCurrent()
    {
        // When both lists have a selection, the track is duplicated and the route is left alone.
        if (TrackList.SelectedItem is not null)
            TrackList.DuplicateSelectedCommand.Execute(null);
        else if (RoutesList.SelectedItem is not null)
            RoutesList.DuplicateSelectedCommand.Execute(null);
    }

    private bool KannKopieren() => TrackList.SelectedItem is not null || RoutesList.SelectedItem is not null;

    // ---------- Umwandlung ----------

    [RelayCommand(CanExecute = nameof(KannTrackInRouteWandeln))]
    private void ConvertTrackToRoute()
    {
        // Does nothing when there is no track to convert or it has no source track.
        var trk = ZuKonvertierenderTrack;
        if (trk?.SourceTrack is null)
            return;
        ConvertOneTrackToRoute(trk);
    }

    [RelayCommand(CanExecute = nameof(KannAlleTracksInRoutenWandeln))]
    private void ConvertAllTracksToRoutes()
    {
        // Loops over a copy of the items. Each track with a source track gives a new route, and
        // the tracks stay in TrackList.
        foreach (var trk in TrackList.Items.ToList())
        {
            if (trk.SourceTrack is not null)
                ConvertOneTrackToRoute(trk);
        }
    }

    /// <summary>
    /// Makes one route point per track point. Points at the chosen indices become via or shaping
    /// points, and the others are marked "calc". A track with fewer than two points is skipped with
    /// no status message.
    /// </summary>
    private void ConvertOneTrackToRoute(RouteItemViewModel trk)
    {
        var route = new GpxRoute { Name = trk.Name };
        var points = trk.Points;
        if (points.Count < 2)
            return;

        // Höchstens N Wegpunkte (Start und Ziel eingeschlossen) in gleichmäßigem
        // Abstand; alle übrigen Punkte gelten als berechnet.
        var n = TrackConversionWayPointNumber;
        // Values below two are raised to two, so start and end are always kept.
        if (n < 2) n = 2;
        var autoShaping = IsAutoShapingActive;
        // Start and end are always selected. With at least two points these are two different
        // indices.
        var viaIndices = new HashSet<int> { 0, points.Count - 1 };
        if (n > 2 && points.Count > 2)
        {
            // Rounding the step up spreads the points over the whole track but may stop short of
            // N. Example: 101 points, n = 5 gives step 25, so indices 0, 25, 50, 75 and 100. With
            // 10 points and n = 5, step is 3, so indices 0, 3, 6 and 9.
            var step = Math.Max(1, (int)Math.Ceiling((points.Count - 1) / (double)(n - 1)));
            // Stops before the last index, which is already in the set, and once n indices are
            // selected.
            var i = step;
            while (i < points.Count - 1 && viaIndices.Count < n)
            {
                viaIndices.Add(i);
                i += step;
            }
        }

        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            var rp = new GpxRoutePoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude };
            // Endpoints are always via points. Interior selected points become shaping points when
            // auto-shaping is on and via points otherwise. Unselected points get Source "calc".
            if (viaIndices.Contains(i))
            {
                if (i == 0 || i == points.Count - 1) { rp.IsViaPoint = true; rp.IsShapingPoint = false; }
                else if (autoShaping) { rp.IsShapingPoint = true; rp.IsViaPoint = false; }
                else { rp.IsViaPoint = true; rp.IsShapingPoint = false; }
            }
            else rp.Source = "calc";
            route.RoutePoints.Add(rp);
        }

        // The new route keeps the track's source file and GPX creator, and the track stays in
        // place.
        var item = new RouteItemViewModel(route)
        {
            ColorHex = NextRouteColor(),
            SourceFileName = trk.SourceFileName,
            SourceFilePath = trk.SourceFilePath,
            GpxCreator = trk.GpxCreator
        };
        RoutesList.Items.Add(item);
        // The count includes both endpoints. For 101 points and n = 5, the status reports 5
        // selected points and 96 calculated ones.
        var viaCount = viaIndices.Count;
        StatusText = string.Format(
            Loc.Instance["Mvm_TrackToRoute"],
            viaCount, autoShaping ? Loc.Instance["Mvm_AutoShaping"] : Loc.Instance["Mvm_AllVia"], points.Count - viaCount);
    }

    // KI-Route in die Routenliste übernehmen
    public void ImportAiRoute(GpxRoute route)
    {
        // Adds the route and selects it, so later edits apply to it.
        var item = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(item);
        RoutesList.SelectedItem = item;
        StatusText = string.Format(Loc.Instance["Mvm_AiRouteImported"], route.Name);
    }

    // Rundtour als Route und/oder Track übernehmen (laut Einstellung).
    public void ImportRoundTrip(IReadOnlyList<GeoLocation> points, string name)
    {
        // Fewer than two points create nothing and leave the status unchanged.
        if (points.Count < 2)
            return;
        var route = new GpxRoute { Name = string.IsNullOrWhiteSpace(name) ? "Round Trip" : name };
        // Indices returned by Rundtour.WegpunktStellen for this point count become via points,
        // with duplicates dropped by the set. All other points are "calc" and none become shaping
        // points.
        var via = new HashSet<int>(Rundtour.WegpunktStellen(points.Count, 29));
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            var rp = new GpxRoutePoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude };
            if (via.Contains(i)) { rp.IsViaPoint = true; rp.IsShapingPoint = false; }
            else rp.Source = "calc";
            route.RoutePoints.Add(rp);
        }
        // A missing or null setting counts as "Route".
        var zielArt = _settings.Get<string>("RoundTripTargetKey", "Route") ?? "Route";
        // mitTrack builds the track and is set for "Track" and "RouteAndTrack". mitRoute builds
        // the route and is set for every value except "Track". So "Route" and unknown values give
        // only a route, and "RouteAndTrack" gives both.
        var mitTrack = string.Equals(zielArt, "Track", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(zielArt, "RouteAndTrack", StringComparison.OrdinalIgnoreCase);
        var mitRoute = !string.Equals(zielArt, "Track", StringComparison.OrdinalIgnoreCase);
        if (mitRoute)
        {
            var rtItem = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
            RoutesList.Items.Add(rtItem);
            // A created route is always selected.
            RoutesList.SelectedItem = rtItem;
        }
        if (mitTrack)
        {
            // Track mit allen Rundtour-Punkten
            var track = new GpxTrack { Name = route.Name };
            var seg = new GpxTrackSegment();
            foreach (var p in points)
                seg.TrackPoints.Add(new GpxTrackPoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude });
            track.Segments.Add(seg);
            var trkItem = new RouteItemViewModel(track) { ColorHex = NextTrackColor() };
            TrackList.Items.Add(trkItem);
            // The track is selected only when no route was made, so "RouteAndTrack" leaves the
            // route selected.
            if (!mitRoute) TrackList.SelectedItem = trkItem;
        }
        StatusText = string.Format(Loc.Instance["Mvm_RoundTripImported"], route.Name);
    }

    /// <summary>Übernimmt eine Schnellroute in die Routenliste.</summary>
    public void AddQuickRoute(GpxRoute route)
    {
        // Used by CreateRouteFromTwoPointsAsync as well as by quick-route callers.
        var item = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(item);
        RoutesList.SelectedItem = item;
        StatusText = string.Format(Loc.Instance["Qr_RouteCreated"], route.Name);
    }

    /// <summary>
    /// Legt eine Route zwischen zwei Punkten an. Mit aktivem Routing-Provider:
    /// berechnete Route, Start und Ziel als Via-Punkte. Ohne Provider oder bei
    /// Fehler: Zweipunkt-Route aus Via-Punkten.
    /// </summary>
    public async Task CreateRouteFromTwoPointsAsync(GeoLocation from, GeoLocation to)
    {
        // Name in der eingestellten Sprache
        var route = new GpxRoute { Name = Loc.Instance["Measure_RouteName"] };
        // The route stays empty when there is no provider or ProSperreGreift(provider) is true.
        // The empty route then takes the fallback below.
        try
        {
            var provider = Routing.SelectedProvider;
            if (provider is not null && !ProSperreGreift(provider))
            {
                var options = Routing.BuildRoutingOptions();
                // Only the two endpoints are sent. In the result, the first and last points become
                // via points and every point in between is "calc".
                var result = await provider.CalculateRouteAsync(new[] { from, to }, options);
                for (int i = 0; i < result.Points.Count; i++)
                {
                    var rpt = result.Points[i];
                    var rp = new GpxRoutePoint { Latitude = rpt.Latitude, Longitude = rpt.Longitude, Elevation = rpt.Altitude };
                    if (i == 0 || i == result.Points.Count - 1)
                        rp.IsViaPoint = true; // Start/Ziel dauerhaft via
                    else
                        rp.Source = "calc";   // von der Berechnung erzeugt
                    route.RoutePoints.Add(rp);
                }
            }
        }
        catch (Exception ex) when (ex is ValhallaEngineUnavailableException || ex is ValhallaNoRouteException)
        {
            // Offline routing failures are logged and a notice is shown at the start location. Any
            // other exception is only logged. Either way the method continues to the fallback
            // check.
            Trace.WriteLine($"CreateRouteFromTwoPointsAsync offline-routing failed: {ex.Message}");
            await ShowOfflineRoutingNoticeAsync(ex, from);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"CreateRouteFromTwoPointsAsync failed: {ex.Message}");
        }

        // Covers no provider, a thrown exception, and a result with fewer than two points. Clear
        // drops any points added before the failure. The fallback points carry no elevation.
        if (route.RoutePoints.Count < 2)
        {
            // Fallback: reine via-Punkte-Route
            route.RoutePoints.Clear();
            route.RoutePoints.Add(new GpxRoutePoint { Latitude = from.Latitude, Longitude = from.Longitude, IsViaPoint = true });
            route.RoutePoints.Add(new GpxRoutePoint { Latitude = to.Latitude, Longitude = to.Longitude, IsViaPoint = true });
        }

        // Both the calculated route and the fallback are added and selected in the same way.
        AddQuickRoute(route);
    }

    // Neue Route am Ort beginnen (ein einzelner Via-Startpunkt)
    public RouteItemViewModel StartNewRouteAt(GeoLocation loc, string? pointName = null, string? poiGuid = null)
    {
        // The name is the localized "new route" text followed by the current time as formatted by
        // Einheiten.Zeit.
        var route = new GpxRoute { Name = Loc.Instance["Suite_NewRoute"] + " " + Einheiten.Zeit(DateTime.Now) };
        // The route starts with one via point, which carries the optional point name and POI guid.
        route.RoutePoints.Add(new GpxRoutePoint { Latitude = loc.Latitude, Longitude = loc.Longitude, Elevation = loc.Altitude, IsViaPoint = true, Name = pointName, PoiGuid = poiGuid });
        var item = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(item);
        RoutesList.SelectedItem = item;
        // Asks the map to redraw. The call is skipped when nobody has subscribed.
        UpdateMapRoutesRequested?.Invoke();
        StatusText = Loc.Instance["Mw_NewRouteStartedHere"];
        // Returns the item so callers can keep working on the new route.
        return item;
    }

    /// <summary>Setzt am Ort einen neuen Startpunkt vor die ausgewählte Route; ohne Route wird eine neue begonnen.</summary>
    public async Task StartRouteHereAsync(GeoLocation loc)
    {
        // Starts a new route instead when nothing is selected, the selection has no source route,
        // or it has no real waypoints.
        var item = RoutesList.SelectedItem;
        if (item?.SourceRoute is null || item.RealWaypointFullIndices.Count == 0)
        {
            StartNewRouteAt(loc);
            return;
        }

        // The contact with connected routes is read before the insert, so the old first point can
        // be passed on after the change.
        var alterErster = VerbundeneRoutenKontakt(item, amAnfang: true);
        item.SourceRoute.RoutePoints.Insert(0, new GpxRoutePoint
        {
            Latitude = loc.Latitude,
            Longitude = loc.Longitude,
            Elevation = loc.Altitude,
            IsViaPoint = true,
        });
        // The rebuild has to run before the recalculation, so the waypoint indices include the new
        // first point.
        item.RebuildFromSource();
        UpdateMapRoutesRequested?.Invoke();
        // Leg 0 now runs from the new start to the previous first waypoint.
        await RecalculateSingleSegmentAsync(0);          // erstes Teilstück neu berechnen
        StatusText = string.Format(Loc.Instance["Mw_RoutePointSetHere"], item.RealWaypointFullIndices.Count);
        await VerbundeneRoutenNachEndpunktAenderungAsync(item, alterErster, amAnfang: true);
    }

    /// <summary>
    /// Fügt einen Wegpunkt in das nächstgelegene Teilstück der ausgewählten Route ein
    /// und berechnet die betroffenen Teilstücke neu.
    /// </summary>
    public async Task InsertViaPointAtNearestSegmentAsync(GeoLocation loc, string? pointName = null, string? poiGuid = null, bool alsShapingPunkt = false)
    {
        // Ohne Route: neue Route beginnen.
        var item = RoutesList.SelectedItem;
        // Without a selected route, a new one begins at the location and keeps the name and POI
        // guid.
        if (item?.SourceRoute is null)
        {
            StartNewRouteAt(loc, pointName, poiGuid);
            return;
        }
        // Das Leg ist erst ab ≥ 2 echten Wegpunkt-Punkten nachzurechnen.
        if (item.RealWaypointFullIndices.Count < 2)
        {
            // With fewer than two real waypoints there is no leg to split, so the point is
            // appended instead.
            await AppendPointToCurrentRouteAsync(loc, pointName, poiGuid);
            return;
        }

        // A null result returns without a status message.
        var platziert = WegpunktAmNaechstenTeilstueckEinfuegen(item, loc, alsViaPunkt: !alsShapingPunkt, pointName, poiGuid);
        if (platziert is null) return;
        var (_, bestIdx) = platziert.Value;

        // Die beiden neuen Teilstücke neu berechnen.
        await RecalculateSegmentRangeAsync(bestIdx, 2);
        StatusText = string.Format(Loc.Instance["Mw_WaypointAdded"], loc);
    }

    /// <summary>Fügt einen neuen Wegpunkt in das nächstgelegene Teilstück der Route ein und liefert ihn mit dem Index des Teilstücks.</summary>
    public (GpxRoutePoint Point, int Segment)? WegpunktAmNaechstenTeilstueckEinfuegen(RouteItemViewModel item, GeoLocation loc, bool alsViaPunkt, string? pointName = null, string? poiGuid = null)
    {
        // Returns null when there is no source route or fewer than two real waypoints. In both
        // cases nothing is changed.
        if (item.SourceRoute is null) return null;
        var wp = item.RealWaypointFullIndices;
        if (wp.Count < 2) return null;
        // wp holds indices into S. Leg s spans S[wp[s]] through S[wp[s + 1]], both inclusive.
        var S = item.SourceRoute.RoutePoints;

        // Teilstück mit dem geringsten Abstand zum Ort bestimmen.
        int bestSeg = 0;
        // Each leg is scored by the source point nearest to the location. Shared boundary points
        // count for both legs, and the strict comparison keeps the earlier leg on a tie. With wp =
        // [0, 5, 9] and index 5 nearest, leg 0 wins.
        double bestSpielraum = double.MaxValue;
        for (int s = 0; s < wp.Count - 1; s++)
        {
            for (int i = wp[s]; i <= wp[s + 1]; i++)
            {
                var d = loc.DistanceTo(new GeoLocation(S[i].Latitude, S[i].Longitude));
                if (d < bestSpielraum) { bestSpielraum = d; bestSeg = s; }
            }
        }

        // Berechnete Zwischenpunkte des Teilstücks verwerfen.
        int start = wp[bestSeg];
        int ende = wp[bestSeg + 1];
        // Walks backwards so removals do not shift indices still to be checked. Only "calc" points
        // strictly between the two waypoints are removed, and non-calc points inside the leg stay.
        for (int i = ende - 1; i > start; i--)
        {
            if (string.Equals(S[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
                S.RemoveAt(i);
        }

        var neu = new GpxRoutePoint
        {
            Latitude = loc.Latitude,
            Longitude = loc.Longitude,
            Elevation = loc.Altitude,
            Name = pointName,
            PoiGuid = poiGuid,
        };
        // Punktart nach Shaping-Modus bestimmen.
        var punktArt = ShapingPunktRegel.Bestimme(ShapingMode, alsViaPunkt, !string.IsNullOrEmpty(poiGuid));
        neu.IsViaPoint = punktArt.IstViaPunkt;
        neu.IsShapingPoint = punktArt.IstShapingPunkt;
        neu.PauseInMinutes = punktArt.PauseInMinuten;
        // Inserted directly after the leg's start waypoint, ahead of any non-calc points left in
        // the leg.
        S.Insert(start + 1, neu);

        // Wegbeschreibung des Startpunkts gilt nicht mehr.
        S[start].Address = null;
        S[start].ItineraryItems = null;

        item.RebuildFromSource();
        UpdateMapRoutesRequested?.Invoke();

        // The leg index refers to the legs before the insert and equals the first of the two new
        // legs.
        return (neu, bestSeg);
    }

    // ---------- Route → Track ----------

    [RelayCommand(CanExecute = nameof(KannRouteInTrackWandeln))]
    private async Task ConvertRouteToTrack()
    {
        // Converts only the selected route and does nothing when it has no source route.
        var rte = RoutesList.SelectedItem;
        if (rte?.SourceRoute is null) return;
        await ConvertOneRouteToTrackAsync(rte);
    }

    [RelayCommand(CanExecute = nameof(KannAlleRoutenInTracksWandeln))]
    private async Task ConvertAllRoutesToTracks()
    {
        // Loops over a copy of the routes, converting them one after another and awaiting each in
        // turn.
        foreach (var rte in RoutesList.Items.ToList())
        {
            if (rte.SourceRoute is not null)
                await ConvertOneRouteToTrackAsync(rte);
        }
    }

    /// <summary>Wandelt eine Route in einen neuen Track mit Kursen, Zeitstempeln und Höhen.</summary>
    private async Task ConvertOneRouteToTrackAsync(RouteItemViewModel rte)
    {
        // Copies route points with their times, or the item's points when the route has none. It
        // then adds bearings, timestamps and, where needed, elevation.
        var track = new GpxTrack { Name = rte.Name };
        var seg = new GpxTrackSegment();

        // Routenpunkte übernehmen; ohne Routenpunkte die Punkte des Eintrags.
        var waypoints = rte.SourceRoute?.RoutePoints;
        // The fallback points come from rte.Points and carry no time, so all of them except the
        // first get computed times.
        if (waypoints is not null && waypoints.Count > 0)
        {
            foreach (var w in waypoints)
            {
                seg.TrackPoints.Add(new GpxTrackPoint
                {
                    Latitude = w.Latitude,
                    Longitude = w.Longitude,
                    Elevation = w.Elevation,
                    Time = w.Time
                });
            }
        }
        else
        {
            foreach (var p in rte.Points)
                seg.TrackPoints.Add(new GpxTrackPoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude });
        }

        // Bearings are set before the timestamps. Neither step depends on the other.
        CalculateTrackBearings(seg.TrackPoints);
        // Zeitstempel aus der Durchschnittsgeschwindigkeit der Route.
        var avgKmh = rte.AvgSpeedKmh ?? RouteMetrics.AverageSpeedFromCurviness(rte.Curviness);
        AssignTrackTimestamps(seg.TrackPoints, avgKmh);
        track.Segments.Add(seg);

        // GpxTrackPoint must be a reference type, because the bearing setter changes list elements
        // in place. The cast list therefore holds the track's own points, and filled elevations
        // end up in the track.
        var addedPoints = seg.TrackPoints.Cast<GpxPoint>().ToList();
        if (NeedsElevation(addedPoints))
        {
            // A failed elevation lookup is ignored, so the track is still added.
            try { await Elevation.FillElevationAsync(addedPoints); }
            catch { }
        }

        // Source file name and path are carried over. Unlike track-to-route, GpxCreator is not.
        var item = new RouteItemViewModel(track) { ColorHex = NextTrackColor(), SourceFileName = rte.SourceFileName, SourceFilePath = rte.SourceFilePath };
        TrackList.Items.Add(item);
    }

    /// <summary>Bestimmt für jeden Trackpunkt den Kurs vom vorigen Punkt; der erste Punkt übernimmt den Kurs des zweiten.</summary>
    private static void CalculateTrackBearings(IList<GpxTrackPoint> points)
    {
        // With fewer than two points no bearing is set.
        if (points.Count < 2) return;
        for (int i = 1; i < points.Count; i++)
        {
            var from = new GeoLocation(points[i - 1].Latitude, points[i - 1].Longitude);
            var to = new GeoLocation(points[i].Latitude, points[i].Longitude);
            // Point i gets the bearing from point i-1 to point i, rounded to two decimals.
            points[i].Bearing = Math.Round(from.BearingTo(to), 2);
        }
        // The first point has no predecessor, so it copies the bearing of the second.
        points[0].Bearing = points[1].Bearing;
    }

    /// <summary>Setzt fehlende Zeitstempel aus Abstand und Durchschnittsgeschwindigkeit; ohne Startzeit beginnt der Track zur nächsten vollen Stunde.</summary>
    private static void AssignTrackTimestamps(IList<GpxTrackPoint> points, double avgSpeedKmh)
    {
        // A speed of zero or less is replaced by 50 km/h.
        if (points.Count == 0) return;
        var speed = avgSpeedKmh > 0 ? avgSpeedKmh : 50.0;
        if (!points[0].Time.HasValue)
            points[0].Time = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
        for (int i = 1; i < points.Count; i++)
        {
            // Existing times are kept. A missing time is counted from the previous point, whether
            // that time was set or computed.
            if (points[i].Time.HasValue) continue;
            var from = new GeoLocation(points[i - 1].Latitude, points[i - 1].Longitude);
            var to = new GeoLocation(points[i].Latitude, points[i].Longitude);
            var km = from.DistanceTo(to) / 1000.0;
            // For example, 5 km at 20 km/h adds 0.25 h, so the point is 15 minutes after the
            // previous one.
            points[i].Time = points[i - 1].Time!.Value.AddHours(km / speed);
        }
    }

    // ---------- Bearbeiten ⇒ als Route speichern ----------
    [RelayCommand]
    private void SaveEditedRoute()
    {
        // A null result leaves the edit points and edit mode unchanged, and the status asks for
        // two points.
        var route = Map.CreateRouteFromEditPoints(Loc.Instance["Suite_NewRoute"] + " " + Einheiten.Zeit(DateTime.Now));
        if (route is null)
        {
            StatusText = Loc.Instance["Mvm_NeedTwoPoints"];
            return;
        }
        var item = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(item);
        RoutesList.SelectedItem = item;
        // Edit points are cleared and edit mode ends only after the route has been added and
        // selected.
        Map.RoutePoints.Clear();
        Map.IsRouteEditMode = false;
        StatusText = string.Format(Loc.Instance["Mvm_RouteCreated"], route.Name, route.RoutePoints.Count);
    }

    /// <summary>Statistik der aktuellen Auswahl als Text für die Zwischenablage.</summary>
    public string GetStatsClipboardText()
    {
        // Returns an empty string when nothing is current. The speed line appears only when there
        // is speed text.
        var item = CurrentItem;
        if (item is null) return "";
        var t = Loc.Instance;
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{t["Clip_Route"]} {item.Name}");
        sb.AppendLine($"{t["Clip_Distance"]} {item.DistanceText}");
        sb.AppendLine($"{t["Clip_Elevation"]} {item.ElevationText}");
        sb.AppendLine($"{t["Clip_Range"]} {item.ElevationRangeText}");
        sb.AppendLine($"{t["Clip_Points"]} {item.PointCount}");
        sb.AppendLine($"{t["Clip_Time"]} {item.DurationText}");
        if (!string.IsNullOrEmpty(item.SpeedText))
            sb.AppendLine($"{t["Clip_Speed"]} {item.SpeedText}");
        sb.AppendLine($"{t["Clip_Source"]} {item.MetadataText}");
        return sb.ToString();
    }

    [RelayCommand]
    private void ToggleTheme() => IsDarkTheme = !IsDarkTheme;

    // ---------- Zuletzt geöffnete Dateien ----------
    // Die zuletzt geöffneten Dateien werden in den Einstellungen gepflegt

    public List<string> RecentFiles
    {
        // Reads the settings store on each access. A missing or null value gives an empty list.
        get => _settings.Get<List<string>>("RecentFiles", new List<string>()) ?? new();
        private set
        {
            _settings.Set("RecentFiles", value);
            OnPropertyChanged(nameof(RecentFiles));
        }
    }

    /// <summary>
    /// Moves the path to the front and keeps at most 10 entries. Adding an 11th entry drops the
    /// last one through RemoveRange(10, 1).
    /// </summary>
    public void AddRecentFile(string path)
    {
        var list = RecentFiles;
        // Remove uses case-sensitive string equality and removes only the first match. Every add
        // removes an existing copy first, so each path appears once.
        list.Remove(path);
        list.Insert(0, path);
        if (list.Count > 10) list.RemoveRange(10, list.Count - 10);
        // Writing the list back through the setter stores it and raises the change notification.
        RecentFiles = list;
    }

    [RelayCommand]
    private void ToggleSearch() => IsSearchVisible = !IsSearchVisible;

    /// <summary>
    /// The toggle is available only when KannInspektorUmschalten allows it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannInspektorUmschalten))]
    private void ToggleElevation() => IsElevationVisible = !IsElevationVisible;

    // ---------- Inspector-Ansicht ----------
    private bool KannInspektorAnsichtOeffnen => Fortgeschritten && !IsInspectorViewActive && !IsCacheExplorerViewActive && !QuickRouting.IsActive;

    /// <summary>
    /// Opens only in advanced mode, when neither the inspector nor the cache explorer is showing
    /// and quick routing is off.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannInspektorAnsichtOeffnen))]
    private void OpenInspectorView() => IsInspectorViewActive = true;

    /// <summary>
    /// Closing is blocked while quick routing is active.
    /// </summary>
    private bool KannInspektorAnsichtSchliessen => IsInspectorViewActive && !QuickRouting.IsActive;

    [RelayCommand(CanExecute = nameof(KannInspektorAnsichtSchliessen))]
    private void HideInspectorView() => IsInspectorViewActive = false;
}
