/*
 * Pairs two GPX points with the distance between them, computed once in the constructor. Debug
 * writes the text of each pair to the trace output and puts numbered pins for both ends on the
 * map, numbered by list position.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;

namespace DorsaTia.Routing
{
    //Used for debugging
    public class DeadEndPoint
    {
        public GpxPoint A { get; }
        public GpxPoint B { get; }
        public double Distance { get; }
        public DeadEndPoint(GpxPoint a, GpxPoint b)
        {
            A = a;
            B = b;            
            Distance = a.GetDistanceFrom(b);
        }
        public override string ToString()
        {
            // Distance is scaled by 1000, labeled m and rounded to one decimal, so 0.01234 prints
            // as 12.3m. Coordinates use invariant culture with seven decimals, so 48.1 prints as
            // 48.1000000.
            return $"Distance:{Math.Round(Distance * 1000, 1)}m " +
                $"A:{A.Latitude.ToString("0,0.0000000", System.Globalization.CultureInfo.InvariantCulture)}, {A.Longitude.ToString("0,0.0000000", System.Globalization.CultureInfo.InvariantCulture)} " +
                $"B:{B.Latitude.ToString("0,0.0000000", System.Globalization.CultureInfo.InvariantCulture)}, {B.Longitude.ToString("0,0.0000000", System.Globalization.CultureInfo.InvariantCulture)}";
        }
        public static void Debug(CustomMap map, List<DeadEndPoint> points)
        {
            var idx = 0;
            foreach (var p in points)
            {
                Trace.WriteLine(p.ToString());
                var aPushpin = new Pushpin()
                {
                    Content = $"A:{idx}",
                    Location = new Location(p.A.GetLocation()),
                    Background = new SolidColorBrush(Color.FromRgb(128, 0, 0))
                };
                // B's pin is shifted 0.00001 degrees in latitude and longitude so it does not sit
                // exactly on A's pin when the two points coincide.
                var bPushpin = new Pushpin()
                {
                    Content = $"B:{idx}",
                    Location = new Location(p.B.Latitude + 0.00001, p.B.Longitude + 0.00001),
                    Background = new SolidColorBrush(Color.FromRgb(0, 0, 128))
                };
                map.TryAddPushPin(aPushpin);
                map.TryAddPushPin(bPushpin);
                idx++;
            }
        }
    }
}
