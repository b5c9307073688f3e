using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services;

/// <summary>
/// Erkennt Koordinaten in kopiertem Text (MainWindow.PruefeZwischenablageAsync): Dezimalgrad
/// werden selbst gelesen, Grad/Minuten-Angaben nur erkannt (die liest der Geocoder).
/// </summary>
public static class ZwischenablageErkennung
{
    // "48.137, 11.575" / "48,137 11,575" / "48.137;11.575" — Breite zuerst.
    private static readonly Regex Dezimal = new(
        @"^\s*(?<lat>[-+]?\d{1,2}(?:[.,]\d+)?)\s*[,; ]\s*(?<lon>[-+]?\d{1,3}(?:[.,]\d+)?)\s*$",
        RegexOptions.CultureInvariant);

    // Grad mit Minuten (und optional Sekunden), z. B. 48°08.2'N 11°34.5'E oder N 48° 8' 12".
    private static readonly Regex GradMinuten = new(
        @"\d{1,3}\s*°\s*\d{1,2}(?:[.,]\d+)?\s*['′]",
        RegexOptions.CultureInvariant);

    /// <summary>Mindestabstand in Grad, unter dem zwei Orte als dieselbe Stelle gelten (~1 m).</summary>
    private const double GleicheStelleGrad = 0.00001;

    /// <summary>True, wenn der Text nicht leer ist, sich vom zuletzt gesehenen unterscheidet
    /// und nach einer Koordinate aussieht.</summary>
    public static bool IstNeueKoordinate(string? zuletztGesehen, string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || text == zuletztGesehen) return false;
        return DezimalKoordinate(text) is not null || IstGradMinutenKoordinate(text);
    }

    /// <summary>Liest "Breite, Laenge" in Dezimalgrad; null, wenn der Text keine gueltige
    /// Koordinate ist.</summary>
    public static GeoLocation? DezimalKoordinate(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        // Comma as separator between both values and as decimal mark cannot both be meant: with
        // exactly one comma and no space or semicolon it separates the values.
        var m = Dezimal.Match(text);
        if (!m.Success) return null;
        if (!double.TryParse(m.Groups["lat"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            || !double.TryParse(m.Groups["lon"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            return null;
        if (Math.Abs(lat) > 90 || Math.Abs(lon) > 180) return null;
        return new GeoLocation(lat, lon);
    }

    /// <summary>True, wenn der Text eine Grad/Minuten-Angabe enthaelt.</summary>
    public static bool IstGradMinutenKoordinate(string? text)
        => !string.IsNullOrWhiteSpace(text) && GradMinuten.Matches(text).Count >= 2;

    /// <summary>True, wenn beide Orte (bis auf etwa einen Meter) dieselbe Stelle bezeichnen.</summary>
    public static bool IstGleicheStelle(GeoLocation? a, GeoLocation? b)
        => a is not null && b is not null
           && Math.Abs(a.Latitude - b.Latitude) < GleicheStelleGrad
           && Math.Abs(a.Longitude - b.Longitude) < GleicheStelleGrad;
}
