/*
 * Downloads a Street View still for a coordinate into a file and returns the ExifInfo text marking
 * it with its heading. It returns null instead of throwing in several cases: no target path is
 * given, the feature is not allowed, no Google key is set, or the response status is not a
 * success. If anything throws, including a cancellation, the target file is deleted when it
 * exists, and the result is null.
 */
using DorsaTia.App.Services.Import;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Holt zu einer Koordinate das Google-Streetview-Standbild in eine Datei und liefert
/// das zugehörige ExifInfo (<see cref="StreetViewImageMarker"/>).
/// </summary>
public sealed class GoogleStreetViewImageService : IStreetViewImageService
{
    /// <summary>
    /// {0} receives "lat,lon" with seven decimals in invariant culture, so 48.1 and 11.5 become
    /// "48.1000000,11.5000000". {1} is the heading, {2} the pitch and {3} the key.
    /// </summary>
    internal const string UrlVorlage = "https://maps.googleapis.com/maps/api/streetview?size=600x400" + "&location={0}&fov=120&heading={1}&pitch={2}&key={3}";

    /// <summary>
    /// A single static client with a 20-second timeout serves every call.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>
    /// Die Adresse eines Standbilds aus Koordinate, Heading (0 = Norden), Neigung und Schlüssel.
    /// </summary>
    internal static string BaueUrl(double breite, double laenge, int heading, int pitch, string schluessel) => string.Format(System.Globalization.CultureInfo.InvariantCulture, UrlVorlage, breite.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture) + "," + laenge.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture), heading, pitch, schluessel);

    public async Task<string?> TryFindStreetViewImageAsync(double breite, double laenge, string zielDatei, int heading = 0, int pitch = 0, CancellationToken ct = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(zielDatei)) return null;
            if (!StreetViewStandbild.Erlaubt) return null;

            var schluessel = DorsaTia.Core.Maps.MapApiKeys.Fuer(DorsaTia.Core.Maps.MapApiKeys.Dienst.GoogleMaps);
            if (string.IsNullOrWhiteSpace(schluessel)) return null;

            var url = BaueUrl(breite, laenge, heading, pitch, schluessel);

            // Only the headers are awaited, so the body streams into the file instead of being
            // buffered first. A non-success status returns before the file is created.
            using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;

            var ordner = Path.GetDirectoryName(zielDatei);
            if (!string.IsNullOrEmpty(ordner)) Directory.CreateDirectory(ordner);

            await using var ziel = File.Create(zielDatei);
            await response.Content.CopyToAsync(ziel, ct).ConfigureAwait(false);

            return StreetViewImageMarker.HeadingInfo(heading);
        }
        catch (Exception ex)
        {
            try { if (File.Exists(zielDatei)) File.Delete(zielDatei); } catch { /* egal */ }
            System.Diagnostics.Trace.WriteLine($"GoogleStreetViewImageService.TryFindStreetViewImageAsync failed: {ex}", "Error");
            return null;
        }
    }
}
