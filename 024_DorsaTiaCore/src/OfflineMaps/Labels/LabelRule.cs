/*
 * Defines the data for one label style rule: an ARGB colour, a zoom-dependent number (LabelStops)
 * and the rule itself. The rule fills its text template from feature properties through
 * OfflineLabelStyle.ResolveTemplate. LabelStops is evaluated once per zoom level to give values
 * such as the text size.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DorsaTia.Core.OfflineMaps.Labels
{
    /// <summary>RGBA 0–255 je Kanal.</summary>
    public readonly struct LabelColor
    {
        public LabelColor(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        /// <summary>
        /// Alpha comes first, as #aarrggbb; for example LabelColor(255, 0, 0, 0) gives "#ff000000".
        /// </summary>
        public override string ToString() => "#" + A.ToString("x2") + R.ToString("x2") + G.ToString("x2") + B.ToString("x2");
    }

    /// <summary>Zoomwerte einer Eigenschaft: <c>stops.length == 1</c> bedeutet konstant, sonst interpolieren.
    /// Bei <c>expBase</c> 1 wird linear interpoliert, denn sonst wäre der Nenner null.</summary>
    public sealed class LabelStops
    {
        private readonly double[][] stops;
        private readonly double expBase;

        public LabelStops(double constant)
        {
            stops = new[] { new[] { 0.0, constant } };
            expBase = 1.0;
        }

        public LabelStops(double[][] stops, double expBase)
        {
            // An empty stop table becomes a single stop with value 0, so Evaluate never indexes an
            // empty array.
            this.stops = stops.Length == 0 ? new[] { new[] { 0.0, 0.0 } } : stops;
            // A base of zero or below falls back to 1, the linear case.
            this.expBase = expBase <= 0 ? 1.0 : expBase;
        }

        public double Evaluate(double zoom)
        {
            // With one stop, or below the first stop, the first value holds. Above the last stop
            // the loop falls through and the last value holds.
            if (stops.Length == 1 || zoom <= stops[0][0]) return stops[0][1];
            for (var i = 1; i < stops.Length; i++)
            {
                if (zoom > stops[i][0]) continue;
                double z0 = stops[i - 1][0], z1 = stops[i][0], v0 = stops[i - 1][1], v1 = stops[i][1];
                double t;
                // Example with stops (10, 12) and (14, 20) at zoom 12: the linear case gives t =
                // 0.5 and a value of 16. Base 2 gives t = (4 - 1) / (16 - 1) = 0.2 and a value of
                // 13.6.
                if (Math.Abs(expBase - 1.0) < 1e-9)
                    t = (zoom - z0) / (z1 - z0);
                else
                    t = (Math.Pow(expBase, zoom - z0) - 1.0) / (Math.Pow(expBase, z1 - z0) - 1.0);
                return v0 + (v1 - v0) * t;
            }
            return stops[stops.Length - 1][1];
        }
    }

    public sealed class LabelRule
    {
        public string Id { get; set; } = "";
        public string SourceLayer { get; set; } = "";
        public int Priority { get; set; }
        public double MinZoom { get; set; }
        public double MaxZoom { get; set; } = 24;
        /// <summary>
        /// The default filter accepts every feature.
        /// </summary>
        public Func<MvtGeometryType, IReadOnlyDictionary<string, object>, bool> Filter { get; set; } = (_, _) => true;
        public string TextField { get; set; } = "";
        public LabelStops TextSize { get; set; } = new LabelStops(16);
        public LabelColor Color { get; set; } = new LabelColor(255, 0, 0, 0);
        public LabelColor HaloColor { get; set; } = new LabelColor(0, 0, 0, 0);
        public double HaloWidth { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// Null lets OfflineLabelSource.Extract choose the placement from the geometry type.
        /// </summary>
        public LabelPlacement? Placement { get; set; }

        /// <summary>
        /// Placeholders with no matching property drop out, and Extract skips the rule when the
        /// resolved text is empty.
        /// </summary>
        public string ResolveText(IReadOnlyDictionary<string, object> props) => OfflineLabelStyle.ResolveTemplate(TextField, props);
    }
}
