/*
 * Fetches a daily weather forecast over HTTP and turns the JSON reply into a tree of plain
 * response objects. GetForecastAsync builds the request URL with BuildUrl, sends it through one
 * shared HttpClient and hands a successful body to Parse. Failed status codes, unreadable JSON and
 * other errors are logged and give null, while cancellation is rethrown. The classes below the
 * service only mirror the JSON shape for deserialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Services.Weather
{
    /// <summary>
    /// Ruft bei Azure Maps die Tagesvorhersage ab. Schlägt ein Aufruf fehl, kommt
    /// null zurück und der Fehler wird protokolliert.
    /// </summary>
    public sealed class AzureMapsWeatherService
    {
        /// <summary>
        /// Base address that already carries the API version, so BuildUrl appends every further
        /// parameter with "&amp;".
        /// </summary>
        public const string Endpoint = "https://atlas.microsoft.com/weather/forecast/daily/json?api-version=1.1";

        /// <summary>
        /// One client is shared by all calls; when the 30-second timeout expires HttpClient throws
        /// TaskCanceledException, an OperationCanceledException, so a timeout reaches the caller as
        /// an exception rather than as null.
        /// </summary>
        private static readonly HttpClient Http = new()
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        public static string BuildUrl(double latitude, double longitude, bool metric, int numberOfDays,
            string language, string apiKey)
        {
            // Invariant culture with seven fixed decimals keeps a dot as decimal separator under
            // any UI culture; for example 52.52 and 13.405 become "52.5200000,13.4050000".
            var query = latitude.ToString("0.0000000", CultureInfo.InvariantCulture)
                        + "," + longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
            // Only language and key are escaped; the other parts are built from digits, dots, a
            // comma and fixed words.
            return Endpoint
                   + "&query=" + query
                   + "&unit=" + (metric ? "metric" : "imperial")
                   + "&duration=" + numberOfDays.ToString(CultureInfo.InvariantCulture)
                   + "&language=" + Uri.EscapeDataString(language)
                   + "&subscription-key=" + Uri.EscapeDataString(apiKey);
        }

        public static WeatherForecastResponse Parse(string json)
        {
            // Null, empty or whitespace bodies give null without trying to deserialize and without
            // a log entry.
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                // A body that is the JSON literal null also yields null; properties absent from
                // the JSON stay null.
                return JsonSerializer.Deserialize<WeatherForecastResponse>(json, JsonOptions);
            }
            catch (JsonException ex)
            {
                DebugLog.Write("[Wetter] Antwort nicht lesbar: " + ex.Message);
                return null;
            }
        }

        /// <summary>Wirft OperationCanceledException beim Abbruch. Andere Fehler ergeben null.</summary>
        public async Task<WeatherForecastResponse> GetForecastAsync(double latitude, double longitude,
            bool metric, int numberOfDays, string language, CancellationToken ct)
        {
            // The subscription key is looked up on each call and goes into the URL as a query
            // parameter.
            var url = BuildUrl(latitude, longitude, metric, numberOfDays, language,
                MapApiKeys.Fuer(MapApiKeys.Dienst.AzureMaps));

            try
            {
                using var response = await Http.GetAsync(url, ct).ConfigureAwait(false);
                // The body is read before the status check so the text of a failed reply can be
                // logged.
                var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    DebugLog.Write($"[Wetter] Azure Maps antwortete {(int)response.StatusCode}: {Kuerze(body)}");
                    return null;
                }

                return Parse(body);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation through ct and the client timeout both reach the
                // caller instead of becoming null.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error, is logged with its message and
                // turned into null.
                DebugLog.Write("[Wetter] Abruf fehlgeschlagen: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Caps logged bodies at 300 characters; a 500-character body is logged as its first 300
        /// characters plus an ellipsis.
        /// </summary>
        private static string Kuerze(string s) => s.Length <= 300 ? s : s[..300] + "…";
    }

    // ---- Antwortstruktur ----

    public sealed class WeatherForecastResponse
    {
        /// <summary>
        /// The response types are settable data holders filled by System.Text.Json; every value
        /// field is nullable, so fields missing from the reply stay null instead of becoming 0 or
        /// false.
        /// </summary>
        [JsonPropertyName("summary")] public WeatherSummary Summary { get; set; }
        [JsonPropertyName("forecasts")] public List<WeatherDailyForecast> Forecasts { get; set; }
    }

    public sealed class WeatherSummary
    {
        [JsonPropertyName("startDate")] public DateTimeOffset? StartDate { get; set; }
        [JsonPropertyName("severity")] public int? Severity { get; set; }
        [JsonPropertyName("phrase")] public string Phrase { get; set; }
        [JsonPropertyName("category")] public string Category { get; set; }
    }

    public sealed class WeatherDailyForecast
    {
        [JsonPropertyName("date")] public DateTimeOffset? Date { get; set; }
        [JsonPropertyName("temperature")] public WeatherTemperatureRange Temperature { get; set; }
        [JsonPropertyName("realFeelTemperature")] public WeatherTemperatureRange RealFeelTemperature { get; set; }
        [JsonPropertyName("hoursOfSun")] public double? HoursOfSun { get; set; }
        [JsonPropertyName("day")] public WeatherDayPart Day { get; set; }
        [JsonPropertyName("night")] public WeatherDayPart Night { get; set; }
        [JsonPropertyName("sources")] public List<string> Sources { get; set; }
    }

    public sealed class WeatherTemperatureRange
    {
        [JsonPropertyName("minimum")] public WeatherUnitValue Minimum { get; set; }
        [JsonPropertyName("maximum")] public WeatherUnitValue Maximum { get; set; }
    }

    /// <summary>
    /// A number paired with its unit text, reused for temperature bounds, wind speed and liquid
    /// totals.
    /// </summary>
    public sealed class WeatherUnitValue
    {
        [JsonPropertyName("value")] public double? Value { get; set; }
        [JsonPropertyName("unit")] public string Unit { get; set; }
        [JsonPropertyName("unitType")] public int? UnitType { get; set; }
    }

    public sealed class WeatherDayPart
    {
        [JsonPropertyName("iconCode")] public int? IconCode { get; set; }
        [JsonPropertyName("iconPhrase")] public string IconPhrase { get; set; }
        [JsonPropertyName("hasPrecipitation")] public bool? HasPrecipitation { get; set; }
        [JsonPropertyName("shortPhrase")] public string ShortPhrase { get; set; }
        [JsonPropertyName("longPhrase")] public string LongPhrase { get; set; }
        [JsonPropertyName("precipitationProbability")] public int? PrecipitationProbability { get; set; }
        [JsonPropertyName("thunderstormProbability")] public int? ThunderstormProbability { get; set; }
        [JsonPropertyName("rainProbability")] public int? RainProbability { get; set; }
        [JsonPropertyName("snowProbability")] public int? SnowProbability { get; set; }
        [JsonPropertyName("iceProbability")] public int? IceProbability { get; set; }
        [JsonPropertyName("cloudCover")] public int? CloudCover { get; set; }
        [JsonPropertyName("wind")] public WeatherWind Wind { get; set; }
        [JsonPropertyName("windGust")] public WeatherWind WindGust { get; set; }
        [JsonPropertyName("totalLiquid")] public WeatherUnitValue TotalLiquid { get; set; }
    }

    public sealed class WeatherWind
    {
        [JsonPropertyName("direction")] public WeatherWindDirection Direction { get; set; }
        [JsonPropertyName("speed")] public WeatherUnitValue Speed { get; set; }
    }

    public sealed class WeatherWindDirection
    {
        [JsonPropertyName("degrees")] public double? Degrees { get; set; }
        [JsonPropertyName("localizedDescription")] public string LocalizedDescription { get; set; }
    }
}
