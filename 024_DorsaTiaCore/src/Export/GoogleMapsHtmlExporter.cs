/*
 * Builds a small HTML page that links to a Google Maps directions URL and shows the route
 * description below it. Points whose Source is "calc" are dropped. The rest may be thinned to 16
 * evenly spaced points. BuildUrl then appends them as path segments, followed by a map centre and
 * zoom derived from their bounding box. The page is written to the stream as UTF-8 without a byte
 * order mark, and the stream is left open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports a Google Maps HTML file with a Google Maps route link.
/// </summary>
public static class GoogleMapsHtmlExporter
{
    private const string Template = """

<!DOCTYPE html>

<html lang="en" xmlns="http://www.w3.org/1999/xhtml">
<head>
    <meta charset="utf-8" />
    <title>www.tourplanner.example</title>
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
    <p>Created with <a href="https://www.tourplanner.example">www.tourplanner.example</a></p>
</body>
</html>
""";

    public static void Export(Stream stream, GpxRoute sourceRoute, bool autoReduce = false, string detailsLabel = "Details")
    {
        // Only points whose source is not "calc" become stops in the link.
        List<GpxRoutePoint> via = sourceRoute.RoutePoints
            .Where(p => p.Source != "calc")
            .ToList();

        // Thinning happens only when requested and only above 16 points.
        if (autoReduce && via.Count > 16)
            via = ReduceTo(via, 16);

        string url = BuildUrl(via);
        string description = sourceRoute.Description ?? "";

        // The heading label appears only when a description exists. Label and description are
        // HTML-encoded; the URL is inserted as built.
        string html = Template
            .Replace("@URL@", url)
            .Replace("@DETAILS@", string.IsNullOrEmpty(description) ? "" : WebUtility.HtmlEncode(detailsLabel))
            .Replace("@DESCRIPTION@", WebUtility.HtmlEncode(description));

        byte[] bytes = Encoding.UTF8.GetBytes(html);
        stream.Write(bytes, 0, bytes.Length);
    }

    private static string BuildUrl(List<GpxRoutePoint> via)
    {
        var ci = CultureInfo.InvariantCulture;
        StringBuilder sb = new("https://www.google.com/maps/dir/");

        double minLat = double.MaxValue, maxLat = double.MinValue, minLon = double.MaxValue, maxLon = double.MinValue;
        foreach (GpxRoutePoint p in via)
        {
            sb.Append(p.Latitude.ToString("F7", ci)).Append(',').Append(p.Longitude.ToString("F7", ci)).Append('/');
            minLat = Math.Min(minLat, p.Latitude);
            maxLat = Math.Max(maxLat, p.Latitude);
            minLon = Math.Min(minLon, p.Longitude);
            maxLon = Math.Max(maxLon, p.Longitude);
        }

        double centerLat = (minLat + maxLat) / 2;
        double centerLon = (minLon + maxLon) / 2;
        // The span is the larger of the latitude and longitude extents, floored at 0.0001 degrees
        // so a single point cannot make the zoom infinite.
        double spanDeg = Math.Max(Math.Max(maxLat - minLat, maxLon - minLon), 0.0001);
        // Zoom is log2(360 / span), rounded to two decimals and clamped to 1..20. For a 1 degree
        // span, log2(360) ≈ 8.49, giving 8.49z.
        double zoom = Math.Clamp(Math.Round(Math.Log2(360.0 / spanDeg), 2), 1.0, 20.0);
        sb.Append('@').Append(centerLat.ToString("F7", ci)).Append(',').Append(centerLon.ToString("F7", ci)).Append(',').Append(zoom.ToString("0.00", ci)).Append('z');
        return sb.ToString();
    }

    private static List<GpxRoutePoint> ReduceTo(List<GpxRoutePoint> points, int max)
    {
        if (points.Count <= max) return points;
        List<GpxRoutePoint> result = new(max) { points[0] };
        // Example: reducing 31 points to 16 gives step 2, so the result is indices 0, 2, 4 … 28,
        // then the last point, 30.
        double step = (double)(points.Count - 1) / (max - 1);
        for (int i = 1; i < max - 1; i++)
            result.Add(points[(int)Math.Round(i * step)]);
        result.Add(points[^1]);
        return result;
    }
}
