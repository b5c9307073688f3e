/*
 * Builds an HTML page linking to a Google Maps directions URL made from a route's non-calculated
 * points. It fills placeholders in a fixed template and writes the result to the stream as UTF-8.
 * The URL lists each point in order, then a viewport centre and zoom derived from the points'
 * bounding box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CalleLin.Core.Gpx;

namespace CalleLin.Core.Export;

public static class GoogleMapsHtmlExporter
{
    private const string Template = """

        <!DOCTYPE html>

        <html lang="en" xmlns="http://www.w3.org/1999/xhtml">
        <head>
            <meta charset="utf-8" />
            <title>www.ridemaps.example</title>
        </head>
        <body style="text-align:left;font-family: Arial, Helvetica, sans-serif;">
            <H1>Click here to start your <a href="@URL@">Google Maps Route</a></H1>
            <br />
            <h3>@DETAILS@</h3>
            <div style="text-align:left;font-family: Arial, Helvetica, sans-serif;">
                @DESCRIPTION@
            </div>
            <br />
            <br />
            <p>Created with <a href="https://www.ridemaps.example">www.ridemaps.example</a></p>
        </body>
        </html>
        """;

    public static void Export(
        Stream stream,
        GpxRoute sourceRoute,
        bool autoReduce = false,
        string detailsLabel = "Details")
    {
        // Points whose Source is "calc" are dropped; the remaining points keep their order.
        var via = sourceRoute.RoutePoints
            .Where(p => p.Source != "calc")
            .ToList();

        // With autoReduce on, a list of more than 16 points is thinned to 16 evenly spaced points,
        // keeping the first and last.
        if (autoReduce && via.Count > 16)
            via = ReduceTo(via, 16);

        var url = BuildUrl(via);
        var description = sourceRoute.Description ?? "";

        // The description and label are HTML-encoded, and the details heading is left blank when
        // there is no description. The URL is inserted unencoded.
        var html = Template
            .Replace("@URL@", url)
            .Replace("@DETAILS@", string.IsNullOrEmpty(description) ? "" : WebUtility.HtmlEncode(detailsLabel))
            .Replace("@DESCRIPTION@", WebUtility.HtmlEncode(description));

        var bytes = Encoding.UTF8.GetBytes(html);
        stream.Write(bytes, 0, bytes.Length);
    }

    private static string BuildUrl(List<GpxRoutePoint> via)
    {
        var ci = CultureInfo.InvariantCulture;
        var sb = new StringBuilder("https://www.google.com/maps/dir/");
        double minLat = double.MaxValue, maxLat = double.MinValue;
        double minLon = double.MaxValue, maxLon = double.MinValue;

        foreach (var pt in via)
        {
            sb.Append(pt.Latitude.ToString("F7", ci)).Append(',')
              .Append(pt.Longitude.ToString("F7", ci)).Append('/');
            minLat = Math.Min(minLat, pt.Latitude);
            maxLat = Math.Max(maxLat, pt.Latitude);
            minLon = Math.Min(minLon, pt.Longitude);
            maxLon = Math.Max(maxLon, pt.Longitude);
        }

        double centerLat = (minLat + maxLat) / 2;
        double centerLon = (minLon + maxLon) / 2;
        // The wider of the latitude and longitude spans sets the zoom, with a floor of 0.0001
        // degrees so the logarithm stays finite. For example, a 1.40625-degree span gives
        // log2(256) = 8, written as 8.00z, and the result is clamped to the range 1 to 20.
        double spanDeg = Math.Max(Math.Max(maxLat - minLat, maxLon - minLon), 0.0001);
        double zoom = Math.Clamp(Math.Round(Math.Log2(360.0 / spanDeg), 2), 1, 20);

        sb.Append('@')
          .Append(centerLat.ToString("F7", ci)).Append(',')
          .Append(centerLon.ToString("F7", ci)).Append(',')
          .Append(zoom.ToString("0.00", ci)).Append('z');

        return sb.ToString();
    }

    private static List<GpxRoutePoint> ReduceTo(List<GpxRoutePoint> points, int max)
    {
        if (points.Count <= max) return points;

        var result = new List<GpxRoutePoint>(max) { points[0] };
        // The step spreads the picks evenly across the list. For example, 30 points reduced to 16
        // gives a step of 29/15 ≈ 1.933, selecting indices 0, 2, 4, 6, 8, and so on up to 29.
        double step = (double)(points.Count - 1) / (max - 1);

        for (int i = 1; i < max - 1; i++)
            result.Add(points[(int)Math.Round(i * step)]);

        result.Add(points[^1]);
        return result;
    }
}
