/*
 * Exports only a route's user points, dropping those with Source "calc", as a new GpxRoute shaped
 * by ViaPointExportOptions. It can also append a dense track that RouteTrackConverter builds from
 * the full source route. The options struct bundles per-format switches and presets, which Export
 * reads as it copies each point.
 */
using System;
using System.IO;
using System.Linq;
using CalleLin.Core.Gpx;

namespace CalleLin.Core.Export;

/// <summary>
/// Each flag switches one part of Export's output. Callers can start from a preset and change a
/// single flag with a with-expression.
/// </summary>
public readonly record struct ViaPointExportOptions(
    bool Symbols,
    bool TripExtensions,
    bool BaseCampHeader,
    bool KeepRefine,
    bool DepartureTime,
    bool EmbedTrack)
{
    public static ViaPointExportOptions Standard => new(Symbols: true, TripExtensions: false, BaseCampHeader: false, KeepRefine: false, DepartureTime: false, EmbedTrack: true);
    public static ViaPointExportOptions DmdMra   => new(Symbols: false, TripExtensions: false, BaseCampHeader: false, KeepRefine: true,  DepartureTime: false, EmbedTrack: true);
    public static ViaPointExportOptions Tread    => new(Symbols: true,  TripExtensions: true,  BaseCampHeader: true,  KeepRefine: false, DepartureTime: true,  EmbedTrack: true);
}

/// <summary>
/// Einheitlicher Exporter für alle via-point-basierten GPX-Exportformate (Standard GPX, DMD MRA, TReAD, BaseCamp).
/// </summary>
public static class ViaPointGpxExporter
{
    public static void Export(Stream stream, GpxRoute sourceRoute, ViaPointExportOptions options)
    {
        // The count includes calc points, which are dropped on the next line.
        if (sourceRoute?.RoutePoints == null || sourceRoute.RoutePoints.Count < 2)
            throw new ArgumentException("Route enthält zu wenige Punkte.", nameof(sourceRoute));

        var viaPoints = sourceRoute.RoutePoints.Where(p => p.Source != "calc").ToList();

        var routeForExport = new GpxRoute
        {
            Name = sourceRoute.Name,
        };
        // With BaseCampHeader only the name is carried over; comment, description, colour,
        // vehicle, profile and hashtags are left off.
        if (!options.BaseCampHeader)
        {
            routeForExport.Comment           = sourceRoute.Comment;
            routeForExport.Description       = sourceRoute.Description;
            routeForExport.DisplayColorHex   = sourceRoute.DisplayColorHex;
            routeForExport.VehicleId         = sourceRoute.VehicleId;
            routeForExport.RoutingProfileId  = sourceRoute.RoutingProfileId;
            routeForExport.HashTags          = sourceRoute.HashTags;
        }

        for (int i = 0; i < viaPoints.Count; i++)
        {
            var original   = viaPoints[i];
            var isStart    = i == 0;
            var isEnd      = i == viaPoints.Count - 1;
            // The first and last exported points are always via points, as is any point with a
            // positive pause; all others become shaping points. A single user point is both start
            // and end.
            var isVia      = isStart || isEnd || (original.PauseInMinutes.HasValue && original.PauseInMinutes.Value > 0);

            var point = new GpxRoutePoint
            {
                Latitude        = original.Latitude,
                Longitude       = original.Longitude,
                Elevation       = original.Elevation,
                Time            = original.Time,
                Name            = original.Name,
                Type            = original.Type,
                Speed           = original.Speed,
                IsSnappedToRoad = original.IsSnappedToRoad,
                Address         = original.Address,
                Bearing         = original.Bearing,
                SpeedLimit      = original.SpeedLimit,
                TruckSpeedLimit = original.TruckSpeedLimit,
                PauseInMinutes  = original.PauseInMinutes,
            };

            if (options.KeepRefine)
                point.IsRefinedRoutePoint = original.IsRefinedRoutePoint;

            if (options.Symbols)
                point.Symbol = isVia ? "Flag, Blue" : "City (Small)";

            if (options.TripExtensions)
            {
                // The flag that does not apply is set to null rather than false.
                point.IsViaPoint    = isVia ? true : null;
                point.IsShapingPoint = !isVia ? true : null;
                // Departure time is set only when trip extensions are on, and only on the start
                // point, taken from its Time.
                if (options.DepartureTime && isStart)
                    point.DepartureTime = original.Time;
            }

            routeForExport.RoutePoints.Add(point);
        }

        using var writer = new GpxWriter(stream);
        writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(sourceRoute.Name));
        writer.WriteRoute(routeForExport);
        if (options.EmbedTrack)
        {
            // The track is built from sourceRoute with its calc points, so it keeps the full road
            // geometry while the route holds only user points.
            var track = RouteTrackConverter.Convert(sourceRoute);
            if (track != null)
                writer.WriteTrack(track);
        }
    }
}
