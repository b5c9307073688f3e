/*
 * Writes a route to a GPX stream as metadata, then waypoints, then one route, then optionally one
 * or more tracks. Route points whose Source is not "calc" are the user's points. Each one becomes
 * both a waypoint and a top-level route point. The "calc" points that follow it are nested under
 * that route point as sub-points with coordinates only. ApplyRole marks the first point as start,
 * the last as destination and the rest as shaping points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Export
{
   public static class BmwConnectedRideExporter
   {
      public static void Export(
         Stream stream,
         GpxRoute sourceRoute,
         bool embedTrack = true,
         double autoSplitMinDistanceKm = 0.0)
      {
         // Rejects a null route, a null point list, or fewer than two points, with a localized
         // message and a German fallback text.
         if (sourceRoute?.RoutePoints == null || sourceRoute.RoutePoints.Count < 2)
            throw new ArgumentException(CoreLocalization.TrOr("Suite_RouteTooFewPoints", "Route enthält zu wenige Punkte."), nameof(sourceRoute));

         var originalWaypoints = new List<GpxRoutePoint>();
         var originalGroups = new List<List<GpxPoint>>();
         List<GpxPoint> currentGroup = null;

         foreach (var point in sourceRoute.RoutePoints)
         {
            // Only an exact "calc" counts as calculated, so any other value, including null,
            // starts a new group.
            if (point.Source != "calc")
            {
               originalWaypoints.Add(point);
               currentGroup = new List<GpxPoint>();
               originalGroups.Add(currentGroup);
            }
            else
            {
               // Calculated points before the first non-calc point have no group yet, so the
               // null-conditional drops them.
               currentGroup?.Add(point);
            }
         }

         using var writer = new GpxWriter(stream);
         writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(sourceRoute.Name));

         for (int i = 0; i < originalWaypoints.Count; i++)
         {
            var original = originalWaypoints[i];
            // Waypoints keep the original Time, while the route points built below do not.
            var waypoint = new GpxWayPoint
            {
               Name = original.Name,
               Comment = original.Comment,
               Time = original.Time,
               Latitude = original.Latitude,
               Longitude = original.Longitude
            };
            // The count is the number of non-calc points only. If there is just one, index 0 is
            // both first and last, and the start role wins.
            ApplyRole(i, originalWaypoints.Count, waypoint);
            writer.WriteWayPoint(waypoint);
         }

         var exportedRoute = new GpxRoute
         {
            Name = sourceRoute.Name,
            Description = sourceRoute.Description
         };

         for (int i = 0; i < originalWaypoints.Count; i++)
         {
            var original = originalWaypoints[i];
            var routePoint = new GpxRoutePoint
            {
               Name = original.Name,
               Comment = original.Comment,
               Latitude = original.Latitude,
               Longitude = original.Longitude
            };
            ApplyRole(i, originalWaypoints.Count, routePoint);

            // originalGroups[i] belongs to originalWaypoints[i] because both lists grow together
            // in the grouping loop.
            foreach (var sub in originalGroups[i])
            {
               routePoint.RoutePoints.Add(new GpxRoutePoint
               {
                  Latitude = sub.Latitude,
                  Longitude = sub.Longitude
               });
            }

            exportedRoute.RoutePoints.Add(routePoint);
         }

         writer.WriteRoute(exportedRoute);

         if (embedTrack)
         {
            // A positive distance writes every track from the split conversion. Zero or a negative
            // value writes a single track, which is skipped when Convert returns null.
            if (autoSplitMinDistanceKm > 0)
            {
               foreach (var t in RouteTrackConverter.ConvertMinDistanceSplit(sourceRoute, autoSplitMinDistanceKm))
                  writer.WriteTrack(t);
            }
            else
            {
               var track = RouteTrackConverter.Convert(sourceRoute);
               if (track != null)
                  writer.WriteTrack(track);
            }
         }
      }

      /// <summary>
      /// Example with count 4: index 0 becomes the green start flag, index 3 the red destination,
      /// and indexes 1 and 2 become shaping points described as "Waypoint 2" and "Waypoint 3".
      /// </summary>
      private static void ApplyRole(int index, int count, GpxPoint point)
      {
         if (index == 0)
         {
            point.Symbol = "Flag, Green";
            point.Type = "start";
            point.Description = "Start of route";
         }
         else if (index == count - 1)
         {
            point.Symbol = "Flag, Red";
            point.Type = "destination";
            point.Description = "Arrive at destination";
         }
         else
         {
            point.Symbol = "Waypoint";
            point.Type = "shaping";
            point.Description = "Waypoint " + (index + 1);
         }
      }
   }
}
