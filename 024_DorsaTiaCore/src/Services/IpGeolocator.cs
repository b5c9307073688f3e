/*
 * Asks the ipapi.co JSON endpoint for a rough location of the public IP address. Both methods
 * share one HttpClient and each sends its own request. Any failure, whether network, timeout,
 * cancellation or bad JSON, is written to Trace and returned as null rather than thrown.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Core.Services;

/// <summary>
/// Grober Standorthinweis ueber die oeffentliche IP-Adresse (ipapi.co).
/// </summary>
public static class IpGeolocator
{
    /// <summary>
    /// Shared by both methods; a request that runs past five seconds throws, and the catch blocks
    /// turn that into null.
    /// </summary>
    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(5)
    };

    /// <summary>Aktueller Standort ueber die oeffentliche IP-Adresse oder null.</summary>
    public static async Task<(double lat, double lon)?> TryGetCurrentLocationAsync(CancellationToken ct = default)
    {
        try
        {
            var json = await _http.GetStringAsync("https://ipapi.co/json/", ct);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Both properties must be numbers within the valid latitude and longitude ranges;
            // otherwise, e.g. a latitude of 95, the method falls through to null.
            if (root.TryGetProperty("latitude", out var latEl) && root.TryGetProperty("longitude", out var lonEl)
                && latEl.TryGetDouble(out var lat) && lonEl.TryGetDouble(out var lon)
                && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180)
                return (lat, lon);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"IpGeolocator.TryGetCurrentLocationAsync failed: {ex.Message}");
        }
        return null;
    }

    /// <summary>Liefert den ISO-2-Code des Staates der oeffentlichen IP-Adresse (ipapi.co).</summary>
    public static async Task<string?> TryGetCountryCodeAsync(CancellationToken ct = default)
    {
        try
        {
            var json = await _http.GetStringAsync("https://ipapi.co/json/", ct);
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("country_code", out var countryEl))
            {
                var code = countryEl.GetString();
                // Only two-letter codes pass, upper-cased, so "ch" becomes "CH"; a missing or
                // longer value gives null.
                if (code?.Length == 2) return code.ToUpperInvariant();
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"IpGeolocator.TryGetCountryCodeAsync failed: {ex.Message}");
        }
        return null;
    }
}
