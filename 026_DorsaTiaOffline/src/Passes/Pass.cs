/*
 * Holds one pass read from the GPX and one country entry of the pass directory. Pass values are
 * set once in the constructor and exposed through private setters, so a parsed pass cannot change
 * afterwards. PassCountry keeps Count publicly settable because the directory build increments it
 * for each pass.
 */
namespace DorsaTia.Offline.Passes
{
    /// <summary>
    /// Ein Pass aus der mitgelieferten passes.gpx.
    /// </summary>
    public sealed class Pass
    {
        /// <summary>
        /// Stores every argument as given, without checks. The parser passes empty strings for
        /// missing text attributes and a grey default colour.
        /// </summary>
        public Pass(
            string name,
            double latitude,
            double longitude,
            int elevation,
            string country,
            string countryName,
            string countryColor,
            string type,
            double gradient,
            string surface,
            string highway,
            string traffic,
            string curviness,
            bool winterClosed,
            string osmId)
        {
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
            Elevation = elevation;
            Country = country;
            CountryName = countryName;
            CountryColor = countryColor;
            Type = type;
            Gradient = gradient;
            Surface = surface;
            Highway = highway;
            Traffic = traffic;
            Curviness = curviness;
            WinterClosed = winterClosed;
            OsmId = osmId;
        }

        public string Name { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        /// <summary>
        /// A whole number rounded from the GPX ele value; it is 0 when that value is missing or
        /// does not parse.
        /// </summary>
        public int Elevation { get; private set; }

        /// <summary>ISO-3166-2, z. B. "AT-TI".</summary>
        public string Country { get; private set; }

        public string CountryName { get; private set; }

        public string CountryColor { get; private set; }

        /// <summary>"Pass", "Wasserscheide" oder "Knackpunkt".</summary>
        public string Type { get; private set; }

        /// <summary>
        /// This is 0 when the gradient attribute is missing or does not parse, so such passes fail
        /// any positive gradient minimum.
        /// </summary>
        public double Gradient { get; private set; }

        /// <summary>"asphalt" | "gravel" | "unpaved" | "";</summary>
        public string Surface { get; private set; }

        public string Highway { get; private set; }

        /// <summary>off_road|very_low|low|medium|high|very_high|"";</summary>
        public string Traffic { get; private set; }

        /// <summary>low|medium|high|"";</summary>
        public string Curviness { get; private set; }

        /// <summary>
        /// True only when the attribute reads "true" in any letter case.
        /// </summary>
        public bool WinterClosed { get; private set; }

        public string OsmId { get; private set; }
    }

    /// <summary>
    /// Ein Land des Gesamtbestands mit Farbe und Anzahl der Paesse.
    /// </summary>
    public sealed class PassCountry
    {
        public PassCountry(
            string code,
            string name,
            string color,
            int count)
        {
            Code = code;
            Name = name;
            Color = color;
            Count = count;
        }

        /// <summary>ISO-3166-2.</summary>
        public string Code { get; private set; }

        public string Name { get; private set; }

        public string Color { get; private set; }

        /// <summary>
        /// Starts at 1 and is incremented by the directory build for each further pass with the
        /// same country code.
        /// </summary>
        public int Count { get; set; }
    }
}
