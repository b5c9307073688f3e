using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using DorsaTia.Core.Maps;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Lädt das Google-Streetview-Standbild eines POIs nach Norden ausgerichtet nach oder
/// schwenkt ein vorhandenes um einen Schritt weiter.
/// </summary>
public static class StreetViewStandbild
{
    internal const string Groesse = "600x400";
    internal const int Blickfeld = 120;
    internal const int Norden = 0;

    /// <summary>
    /// Nur mit eigenem Google-Schlüssel und passender Freischaltung erlaubt.
    /// </summary>
    public static bool Erlaubt => DorsaTia.Core.Licensing.PremiumDienste.MitEigenemSchluesselErlaubt(MapApiKeys.PersonalGoogleKey);

    internal static string Adresse(double lat, double lon, int heading, string key)
        => $"https://maps.googleapis.com/maps/api/streetview?size={Groesse}"
           + $"&location={lat.ToString("0.000000", CultureInfo.InvariantCulture)},{lon.ToString("0.000000", CultureInfo.InvariantCulture)}"
           + $"&fov={Blickfeld}&heading={heading}&pitch=0&key={key}";

    internal static string MetadatenAdresse(double lat, double lon, string key)
        => $"https://maps.googleapis.com/maps/api/streetview/metadata"
           + $"?location={lat.ToString("0.000000", CultureInfo.InvariantCulture)},{lon.ToString("0.000000", CultureInfo.InvariantCulture)}&key={key}";

    /// <summary>
    /// Same text as StreetViewImageMarker.HeadingInfo, so IstStreetViewBild and Heading can read it
    /// back.
    /// </summary>
    internal static string AusrichtungsInfo(int heading) => $"Google Streetview - Heading={heading}°";

    /// <summary>
    /// Ob das Bild des POIs ein nachgeladenes Streetview-Standbild ist.
    /// </summary>
    public static bool IstStreetViewBild(POI? poi)
        => poi is not null && poi.HasImage
            && poi.ExifInfo?.Contains("Google Streetview - Heading=", StringComparison.Ordinal) == true;

    /// <summary>
    /// Das Heading aus dem ExifInfo — steht keins dort, gilt Norden.
    /// </summary>
    internal static int Heading(string? exifInfo)
    {
        // A missing or unreadable heading counts as north (0).
        if (exifInfo is null) return Norden;
        var m = HeadingMuster.Match(exifInfo);
        return m.Success && int.TryParse(m.Groups[1].Value, out var heading) ? heading : Norden;
    }

    /// <summary>
    /// Das um einen Schritt gedrehte Heading, auf 0–359 Grad gebracht.
    /// </summary>
    /// <param name="heading">Das bisherige Heading in Grad.</param>
    /// <param name="schritt">Der Schritt in Grad (auch negativ).</param>
    /// <returns>Das neue Heading in 0–359 Grad.</returns>
    internal static int Geschwenkt(int heading, int schritt)
    {
        // C# % keeps the sign of the dividend, so the result is corrected: 10 − 30 = −20 gives
        // 340, and 350 + 30 = 380 gives 20.
        var neu = (heading + schritt) % 360;
        return neu < 0 ? neu + 360 : neu;
    }

    /// <summary>
    /// Holt das Streetview-Standbild des POIs mit um <paramref name="schritt"/> gedrehtem
    /// Heading, ersetzt das bisherige Bild und trägt das neue Heading ins ExifInfo ein.
    /// </summary>
    /// <param name="poi">Der POI mit Streetview-Bild.</param>
    /// <param name="db">Die Datenbank, in der der POI aktualisiert wird.</param>
    /// <param name="schritt">Der Schwenk in Grad.</param>
    /// <param name="ct">Das CancellationToken.</param>
    /// <returns>Wahr, wenn das Bild ersetzt wurde.</returns>
    public static async Task<bool> SchwenkenAsync(POI poi, TdDatabase db, int schritt, CancellationToken ct = default)
    {
        // Only POIs whose current image is a Street View image with a heading marker can be
        // turned; others are left alone.
        if (!Erlaubt || !IstStreetViewBild(poi) || !poi.HasLocation) return false;
        var schluessel = MapApiKeys.Fuer(MapApiKeys.Dienst.GoogleMaps);
        if (string.IsNullOrWhiteSpace(schluessel)) return false;

        var heading = Geschwenkt(Heading(poi.ExifInfo), schritt);
        try
        {
            var bild = await _http.GetByteArrayAsync(Adresse(poi.Latitude!.Value, poi.Longitude!.Value, heading, schluessel), ct);
            // Responses under 1 KB are taken as "no image" and the existing picture is kept.
            if (bild.Length < 1024) return false;   // kein Streetview-Bild

            // Assumes a Street View POI always has an Attachment; a null one throws and is logged
            // by the catch below.
            var ziel = Path.Combine(DorsaTia.Data.DatabaseFileHelper.GetFolder(DorsaTia.Data.DatabaseFileKind.POI), poi.Attachment!);

            // Erst in eine Nebendatei schreiben, dann ersetzen — so bleibt das alte Bild bei einem Abbruch erhalten.
            var neben = ziel + ".neu";
            await File.WriteAllBytesAsync(neben, bild, ct);
            // Writing to ".neu" first and then moving keeps the old image intact if the download
            // or write fails partway.
            File.Move(neben, ziel, overwrite: true);
            poi.ExifInfo = AusrichtungsInfo(heading);
            // An unsaved POI (Id 0 or less) only changes in memory; a null db skips the update.
            if (poi.Id > 0) db?.Pois.Update(poi);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write("StreetViewStandbild.SchwenkenAsync failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Holt, falls es am Ort eines gibt, das nach Norden ausgerichtete Streetview-Standbild
    /// als neuen Anhang des POIs.
    /// </summary>
    public static async Task<bool> NachNordenHolenAsync(POI poi, TdDatabase db, CancellationToken ct = default)
    {
        if (!Erlaubt || poi is null || !poi.HasLocation) return false;
        var key = MapApiKeys.Fuer(MapApiKeys.Dienst.GoogleMaps);
        if (string.IsNullOrWhiteSpace(key)) return false;

        double lat = poi.Latitude!.Value, lon = poi.Longitude!.Value;
        try
        {
            // Zuerst über die Metadaten prüfen, ob es am Ort ein Standbild gibt.
            var meta = await _http.GetStringAsync(MetadatenAdresse(lat, lon, key), ct);
            // Both JSON spacings of the status field are accepted; any other status, such as no
            // imagery, ends the call before any image is downloaded.
            if (!meta.Contains("\"status\" : \"OK\"", StringComparison.Ordinal) &&
                !meta.Contains("\"status\":\"OK\"", StringComparison.Ordinal)) return false;

            var bild = await _http.GetByteArrayAsync(Adresse(lat, lon, Norden, key), ct);
            if (bild.Length < 1024) return false;

            // A missing GUID is assigned here, since the attachment name is derived from it.
            poi.GUID ??= Guid.NewGuid().ToString();
            var name = DorsaTia.Data.DatabaseFileHelper.NewAttachmentName(poi.GUID, ".jpg");
            var ordner = DorsaTia.Data.DatabaseFileHelper.GetFolder(DorsaTia.Data.DatabaseFileKind.POI);
            Directory.CreateDirectory(ordner);
            var ziel = Path.Combine(ordner, name);
            var neben = ziel + ".neu";
            await File.WriteAllBytesAsync(neben, bild, ct);
            File.Move(neben, ziel, overwrite: true);

            // The attachment name is set only after the file is in place, so the POI never points
            // to a missing file.
            poi.Attachment = name;
            poi.ExifInfo = AusrichtungsInfo(Norden);
            if (poi.Id > 0) db?.Pois.Update(poi);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write("StreetViewStandbild.NachNordenHolenAsync failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Shared for all calls with a 20-second timeout; a timeout ends in the catch blocks and yields
    /// false.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Allows a minus sign so headings written as negative are still read back.
    /// </summary>
    private static readonly Regex HeadingMuster = new("Heading=(-?\\d+)", RegexOptions.Compiled);
}
