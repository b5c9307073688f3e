using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Services;

/// <summary>
/// Plattformneutraler Aufloesungsdienst Ort &lt;-&gt; Koordinaten:
/// Vorwaertssuche (Ort -&gt; Treffer) und Rueckwaertsaufloesung (Koordinaten -&gt;
/// Adressangaben).
/// </summary>
public interface IGeocodingService
{
    /// <summary>Sucht einen Ort (Volltext) -- alle Treffer, in der Reihenfolge des Anbieters.</summary>
    Task<IReadOnlyList<GeocodingResult>> SearchAsync(string query, CancellationToken ct = default);

    /// <summary>Loest Koordinaten in Adressangaben auf (Rueckwaertssuche).</summary>
    Task<GeocodingResult> ReverseAsync(double latitude, double longitude, CancellationToken ct = default);

    /// <summary>
    /// Loest Koordinaten direkt auf den Staatsnamen auf (z.B. "Schweiz"). Die
    /// Standardimplementierung liefert <c>null</c>.
    /// </summary>
    Task<string?> ReverseCountryNameAsync(double latitude, double longitude, CancellationToken ct = default) => Task.FromResult<string?>(null);
}

/// <summary>
/// Ein Treffer einer Geocoding-Suche oder Rueckwaertsaufloesung.
/// </summary>
public record GeocodingResult(
    string DisplayName,
    GeoLocation Location,
    string Type,
    BoundingBox Bounds,
    string? CountryCode = null,
    string? Locality = null,
    string? CountryName = null);
