/*
 * Writes points as delimited text: a "# name" line, a header, then one row per point. Each row
 * holds a 1-based index, latitude and longitude with six decimals, altitude with one decimal or
 * left empty, and the running distance from the start in km.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export
{
   public static class CsvExporter
   {
      public static void Export(
         Stream stream,
         string name,
         IReadOnlyList<GeoLocation> points,
         string separator = ";")
      {
         // leaveOpen is true, so the caller's stream stays open after the writer is disposed.
         using (var writer = new StreamWriter(stream, Encoding.UTF8, -1, true))
         {
            var ci = CultureInfo.InvariantCulture;

            writer.WriteLine("# " + name);
            writer.WriteLine(
               $"Index{separator}Latitude{separator}Longitude{separator}Altitude (m){separator}Distance from start (km)");

            double cumulative = 0;
            for (int i = 0; i < points.Count; i++)
            {
               // Adds the leg from the previous point, divided by 1000 to match the km column, so
               // the first row shows 0.000.
               if (i > 0)
                  cumulative += points[i - 1].DistanceTo(points[i]) / 1000.0;

               string alt = points[i].Altitude.HasValue ? points[i].Altitude.Value.ToString("F1", ci) : "";

               writer.WriteLine(
                  $"{i + 1}{separator}{points[i].Latitude.ToString("F6", ci)}{separator}{points[i].Longitude.ToString("F6", ci)}{separator}{alt}{separator}{cumulative.ToString("F3", ci)}");
            }
         }
      }
   }
}
