/*
 * Reads a JSON metadata stream token by token, finds every "bounds" object at any depth, and
 * merges the complete ones into one enclosing rectangle. The path overload opens the file and
 * hands the stream to the stream overload, which does all the parsing with a forward-only reader
 * and keeps no shared state.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Ein achsenparalleles Geokoordinaten-Rechteck aus einer
    /// Oberflächen-Kachel-Metadatendatei — entspricht dem Feld
    /// <c>bounds</c> ("minlat", "minlon", "maxlat", "maxlon").
    /// </summary>
    public readonly record struct SurfaceBBox(double MinLat, double MinLon, double MaxLat, double MaxLon);

    public static class SurfaceTileBounds
    {
        private const string BoundsProperty = "bounds";

        /// <summary>
        /// Liest die Hüllkurve aus einer Oberflächen-Kachel-Metadatendatei:
        /// das vereinigte Rechteck aller vollständigen <c>bounds</c>-Objekte.
        ///
        /// Liefert <c>null</c>, wenn die Datei keine lesbaren Einträge enthält.
        /// </summary>
        public static SurfaceBBox? ReadHull(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);

            // Disposing the reader also closes the caller's stream, since Newtonsoft's reader
            // closes its input by default.
            using var reader = new JsonTextReader(new StreamReader(stream));
            // The running extremes start inverted, so the first complete bounds object replaces
            // all four; for example, minlat values 47 and then 46.5 leave overallMinLat at 46.5.
            var overallMinLat = double.MaxValue; var overallMinLon = double.MaxValue;
            var overallMaxLat = double.MinValue; var overallMaxLon = double.MinValue;
            var any = false;

            while (reader.Read())
            {
                // The second Read consumes the property's value, so a "bounds" whose value is an
                // array or null is skipped here.
                if (reader.TokenType != JsonToken.PropertyName
                    || !string.Equals((string?)reader.Value, BoundsProperty, StringComparison.Ordinal)
                    || !reader.Read() || reader.TokenType != JsonToken.StartObject)
                {
                    continue;
                }

                var minlat = 0.0; var minlon = 0.0; var maxlat = 0.0; var maxlon = 0.0;
                bool hasMinLat = false, hasMinLon = false, hasMaxLat = false, hasMaxLon = false;

                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndObject)
                    {
                        // An object that lacks any of the four keys is dropped whole rather than
                        // filled in with zeros.
                        if (!hasMinLat || !hasMinLon || !hasMaxLat || !hasMaxLon)
                        {
                            break;
                        }

                        any = true;
                        if (minlat < overallMinLat) overallMinLat = minlat;
                        if (minlon < overallMinLon) overallMinLon = minlon;
                        if (maxlat > overallMaxLat) overallMaxLat = maxlat;
                        if (maxlon > overallMaxLon) overallMaxLon = maxlon;
                        break;
                    }

                    if (reader.TokenType != JsonToken.PropertyName)
                    {
                        continue;
                    }

                    var propertyName = (string?)reader.Value;
                    // Integer tokens count too, so "minlat": 47 is accepted, while string or null
                    // values leave that key unset.
                    if (!reader.Read() || (reader.TokenType != JsonToken.Float && reader.TokenType != JsonToken.Integer))
                    {
                        continue;
                    }

                    // The reader boxes numbers as double or long, and Convert handles both.
                    var value = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                    switch (propertyName)
                    {
                        case "minlat": minlat = value; hasMinLat = true; break;
                        case "minlon": minlon = value; hasMinLon = true; break;
                        case "maxlat": maxlat = value; hasMaxLat = true; break;
                        case "maxlon": maxlon = value; hasMaxLon = true; break;
                    }
                }
            }

            // Without this check, an input with no complete bounds would return the sentinel
            // extremes as a rectangle.
            if (!any)
            {
                return null;
            }

            return new SurfaceBBox(overallMinLat, overallMinLon, overallMaxLat, overallMaxLon);
        }

        public static SurfaceBBox? ReadHull(string path)
        {
            // A missing file makes File.OpenRead throw rather than return null.
            using var stream = File.OpenRead(path);
            return ReadHull(stream);
        }
    }
}
