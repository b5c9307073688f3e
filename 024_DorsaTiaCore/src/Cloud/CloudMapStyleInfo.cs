/*
 * Builds a style header from one JSON object of the map-style API, fills missing fields with
 * defaults and converts both timestamps to UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace DorsaTia.Core.Cloud
{
    /// <summary>
    /// Kopf eines Cloud-Stils wie der Server ihn ausliefert
    /// (api/mapstyles): Name, Version, Zeiten – ohne Stilinhalt.
    /// </summary>
    public sealed class CloudMapStyleInfo
    {
        /// <summary>
        /// Null when the JSON has no id; ListAsync drops such entries.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime UpdatedUtc { get; set; }
        public string Device { get; set; }
        public string Product { get; set; }
        /// <summary>
        /// Defaults to 1, not 0, when the field is absent.
        /// </summary>
        public int FormatVersion { get; set; }
        public bool HasDayPreview { get; set; }
        public bool HasNightPreview { get; set; }

        internal static CloudMapStyleInfo From(JToken j)
        {
            // A null or non-object token gives null, which GetAsync and UploadAsync report as
            // ServerError.
            if (j == null || j.Type != JTokenType.Object)
                return null;
            return new CloudMapStyleInfo
            {
                Id = (string)j["id"],
                Name = (string)j["name"] ?? "",
                Version = (int?)j["version"] ?? 0,
                CreatedUtc = ToUtc(j["createdUtc"]),
                UpdatedUtc = ToUtc(j["updatedUtc"]),
                Device = (string)j["device"] ?? "",
                Product = (string)j["product"] ?? "",
                FormatVersion = (int?)j["formatVersion"] ?? 1,
                HasDayPreview = (bool?)j["hasDayPreview"] ?? false,
                HasNightPreview = (bool?)j["hasNightPreview"] ?? false,
            };
        }

        // Zeit kommt als Datumstoken oder als Text; beides wird
        // sauber als Utc markiert.
        private static DateTime ToUtc(JToken t)
        {
            // A missing field yields DateTime.MinValue, and so does text that cannot be parsed.
            if (t == null)
                return DateTime.MinValue;
            // Json.NET normally turns ISO date strings into Date tokens when parsing; a Local or
            // Unspecified value is shifted to UTC here.
            if (t.Type == JTokenType.Date)
                return ((DateTime)t).ToUniversalTime();
            // Text without an offset is taken as UTC, and text with an offset is converted, so
            // 12:00+02:00 becomes 10:00.
            if (!DateTime.TryParse((string)t, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime dt))
                return DateTime.MinValue;
            return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }
    }
}
