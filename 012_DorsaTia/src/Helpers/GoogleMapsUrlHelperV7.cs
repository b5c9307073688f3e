using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Reads the stops of a Google Maps directions link ("/maps/dir/Stop1/Stop2/..." or
    /// "/maps/dir/?api=1&amp;origin=...&amp;waypoints=...|...&amp;destination=...") in their order.
    /// A stop given as "lat,lon" gets its location; a stop given as text keeps it in Address and
    /// Name and stays without location, so the caller can resolve it.
    /// </summary>
    [Localizable(false)]
    public static class GoogleMapsUrlHelperV7
    {
        private static Regex RegexLatLon { get; } = new Regex(@"^\s*(-?\d+(?:\.\d+)?)\s*,\s*(-?\d+(?:\.\d+)?)\s*$");

        public static List<GpxRoutePoint> ParseUrl(string url)
        {
            var points = new List<GpxRoutePoint>();
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return points;
            }

            var query = uri.Query.TrimStart('?')
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : string.Empty, StringComparer.OrdinalIgnoreCase);

            if (query.ContainsKey("api") && (query.ContainsKey("origin") || query.ContainsKey("destination")))
            {
                // Maps URLs form: origin, then the waypoints separated by '|', then the destination.
                var stops = new List<string>();
                if (query.TryGetValue("origin", out string origin)) { stops.Add(origin); }
                if (query.TryGetValue("waypoints", out string waypoints))
                {
                    stops.AddRange(Uri.UnescapeDataString(waypoints).Split('|'));
                }
                if (query.TryGetValue("destination", out string destination)) { stops.Add(destination); }

                foreach (var stop in stops)
                {
                    AddStop(points, stop);
                }

                return points;
            }

            // Path form: every segment after "dir/" is a stop until the map centre ("@...") or the
            // data part ("data=...").
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            int dirIndex = segments.FindIndex(s => s.Equals("dir", StringComparison.OrdinalIgnoreCase));
            if (dirIndex < 0)
            {
                return points;
            }

            foreach (var segment in segments.Skip(dirIndex + 1))
            {
                if (segment.StartsWith("@") || segment.StartsWith("data="))
                {
                    break;
                }

                AddStop(points, segment);
            }

            return points;
        }

        private static void AddStop(List<GpxRoutePoint> points, string stop)
        {
            var text = Uri.UnescapeDataString(stop ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var match = RegexLatLon.Match(text.Replace("+", string.Empty));
            if (match.Success
                && double.TryParse(match.Groups[1].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(match.Groups[2].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double longitude))
            {
                points.Add(new GpxRoutePoint(latitude, longitude));
                return;
            }

            points.Add(new GpxRoutePoint { Address = text, Name = text.Replace('+', ' ') });
        }
    }
}
