/*
 * Turns coordinates into a place name or a full address, and both public methods share one lookup
 * path. FrageAsync returns null when there is no service or offline mode is on. Otherwise it
 * answers repeat points from a dictionary and spaces real requests at least 1.1 seconds apart.
 * Failed or timed-out lookups are also cached as null, so the same point is not asked again.
 */
using DorsaTia.Core.Services;
using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Services.Teilen;

/// <summary>Standort per Rueckwaerts-Geokodierung ueber den vorhandenen Dienst <see cref="IGeocodingService"/> (Nominatim).
/// Hoechstens eine Anfrage je Sekunde; gleiche Punkte kommen im Dokument mehrfach vor, darum zwischengespeichert.
/// Im Offline-Modus wird nichts abgefragt.</summary>
public sealed class NominatimOrtsaufloesung : ITeilenOrtsaufloesung
{
    /// <summary>
    /// The gap is slightly above one second between consecutive requests.
    /// </summary>
    private static readonly TimeSpan Abstand = TimeSpan.FromMilliseconds(1100);
    private readonly IGeocodingService _dienst;
    private readonly Dictionary<(double Lat, double Lon), GeocodingResult?> _speicher = new();
    private DateTime _letzte = DateTime.MinValue;

    public NominatimOrtsaufloesung(IGeocodingService dienst) => _dienst = dienst;

    public async Task<string?> OrtsnameAsync(double latitude, double longitude)
    {
        var ergebnis = await FrageAsync(latitude, longitude);
        if (ergebnis is null) return null;
        // Ortschaft bevorzugt; ohne sie der erste Teil der Adresszeile.
        return string.IsNullOrWhiteSpace(ergebnis.Locality) ? ergebnis.DisplayName?.Split(',').FirstOrDefault()?.Trim() : ergebnis.Locality;
    }

    public async Task<string?> AdresseAsync(double latitude, double longitude)
    {
        var ergebnis = await FrageAsync(latitude, longitude);
        return ergebnis?.DisplayName;
    }

    private async Task<GeocodingResult?> FrageAsync(double lat, double lon)
    {
        if (_dienst is null || AzureMapsRoadNameResolver.IsOfflineModeActive) return null;

        // Six decimals make 48.1234567 and 48.1234571 both 48.123457, so they share one cache
        // entry.
        var schluessel = (Math.Round(lat, 6), Math.Round(lon, 6));
        if (_speicher.TryGetValue(schluessel, out var schon)) return schon;

        var rest = DateTime.UtcNow - _letzte;
        // If the last request ended 300 ms ago, this waits 800 ms. The first call never waits,
        // because _letzte starts at MinValue.
        if (rest < Abstand) await Task.Delay(Abstand - rest);

        GeocodingResult? ergebnis = null;
        // Each request gets its own ten-second timeout, and an exception leaves the result null.
        try { using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)); ergebnis = await _dienst.ReverseAsync(lat, lon, cts.Token); }
        catch (Exception ex) { DebugLog.Write($"[Teilen] Rueckwaerts-Geokodierung fehlgeschlagen: {ex.Message}"); }
        // The gap is measured from the end of the previous request.
        _letzte = DateTime.UtcNow;
        _speicher[schluessel] = ergebnis;
        return ergebnis;
    }
}
