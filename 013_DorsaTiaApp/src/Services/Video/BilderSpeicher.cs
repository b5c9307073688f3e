/*
 * Stores one picture result per element as an indented JSON file in a folder, with the file name
 * taken from a SHA-1 hash of the element's key. Lade refreshes a file's write time, so RaeumeAuf
 * only deletes lists that have been neither written nor read within the chosen number of days.
 * Locks are kept in their own files under the key "sperre:" plus the coarse key, as a list of
 * length/centre entries. Both the lock methods and SucheAehnlich decide whether two routes match
 * by calling GleicheStrecke. SucheAehnlich reads every file in the folder to find the closest
 * match by start and destination.
 */
using System.Text.Json;

using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Video;

/// <summary>
/// Merkt sich für jedes Element (Schlüssel = DetailSchluessel) das Bilder-Ergebnis als JSON-Datei.
/// Dazu kommen Sperren für Strecken, die nach Länge und Mitte verglichen werden.
/// </summary>
public sealed class BilderSpeicher
{
    /// <summary>
    /// The same options are used for reading and writing, so files written by Speichere can be read
    /// back by Lade and SucheAehnlich.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string _ordner;

    public BilderSpeicher(string? ordner = null)
    {
        // Without an explicit folder, the app data folder plus VideoBilder/Listen is used; the
        // folder is only created when Speichere runs.
        _ordner = ordner
            ?? Path.Combine(new DorsaTia.App.Platform.DesktopPlatformService().GetAppDataFolder(),
                "VideoBilder", "Listen");
    }

    /// <summary>Dateiname für ein Element.</summary>
    public string DateiFuer(string elementSchluessel)
    {
        // SHA-1 nur als kurzer Dateiname.
        string hex = Convert.ToHexString(
            System.Security.Cryptography.SHA1.HashData(
                System.Text.Encoding.UTF8.GetBytes(elementSchluessel ?? string.Empty)));
        // Only the first 16 hex characters (64 bits of the hash) are kept, and a null key is
        // hashed like an empty string.
        return Path.Combine(_ordner, hex[..16] + ".json");
    }

    /// <summary>Löscht Bildlisten älter als <paramref name="tage"/> (standardmäßig 180). Gibt die Anzahl gelöschter Listen zurück.</summary>
    public int RaeumeAuf(int tage = 180)
    {
        int geloescht = 0;
        try
        {
            if (!Directory.Exists(_ordner)) return 0;
            // With tage = 180, the cutoff is now minus 180 days; a file written or read through
            // Lade at or after that moment is kept.
            var grenze = DateTime.UtcNow.AddDays(-tage);
            foreach (string f in Directory.EnumerateFiles(_ordner, "*.json"))
            {
                if (File.GetLastWriteTimeUtc(f) >= grenze) continue;
                // If a single delete fails, it is logged and the loop goes on, so the count only
                // includes files that were actually removed.
                try { File.Delete(f); geloescht++; }
                catch (Exception ex) { DebugLog.Write($"[Video] Alte Bildliste bleibt: {f}: {ex.Message}"); }
            }
        }
        catch (Exception ex) { DebugLog.Write($"[Video] Aufraeumen der Bildlisten: {ex.Message}"); }
        return geloescht;
    }

    /// <summary>Gleiche Strecke = gleiche Länge (innerhalb 10 %) und Mitte nah beieinander (innerhalb 2 km).</summary>
    public static bool GleicheStrecke(double laengeA, GeoLocation mitteA,
        double laengeB, GeoLocation mitteB)
    {
        double groesser = Math.Max(laengeA, laengeB);
        // The tolerance is relative, so units do not matter: 10 vs 10.8 gives a difference of 0.8,
        // which is within 1.08 and passes, while 10 vs 11.5 gives 1.5, which is over 1.15 and
        // fails; if both lengths are 0, the length check is skipped.
        if (groesser > 0 && Math.Abs(laengeA - laengeB) > 0.10 * groesser) return false;
        // DistanceTo is treated as metres here, just as SucheAehnlich divides it by 1000 to get
        // km.
        return mitteA.DistanceTo(mitteB) <= 2_000.0;
    }

    /// <summary>
    /// Sperren sind auf Listen-Ebene gespeichert und gelten für jede
    /// Strecke ähnlicher Länge und Mitte.
    /// </summary>
    public bool LadeSperre(string grobSchluessel, double laengeKm, GeoLocation mitte)
    {
        if (mitte == null) return false;
        // The prefix keeps lock entries in files separate from element entries that use the same
        // key.
        VideoBilderStand? stand = Lade("sperre:" + grobSchluessel);
        // Returns false when the file is missing, unreadable or has no lock list; otherwise
        // returns true if any stored route matches.
        return stand?.Sperren?.Any(e => GleicheStrecke(
            laengeKm,
            mitte,
            e.LaengeKm,
            new GeoLocation(e.MitteLat, e.MitteLon))) == true;
    }

    /// <summary>
    /// Works as read-modify-write: every similar entry is removed, a single new one is added if
    /// gesperrt is true, and an empty list deletes the file.
    /// </summary>
    public void SpeichereSperre(string grobSchluessel, double laengeKm, GeoLocation mitte, bool gesperrt)
    {
        if (mitte == null) return;
        string sperrSchluessel = "sperre:" + grobSchluessel;
        VideoBilderStand stand = Lade(sperrSchluessel) ?? new VideoBilderStand();
        System.Collections.Generic.List<VideoSperrStrecke> vorhanden =
            stand.Sperren ?? new System.Collections.Generic.List<VideoSperrStrecke>();
        // Vorhandene Sperre derselben Strecke ersetzen.
        vorhanden.RemoveAll(e => GleicheStrecke(
            laengeKm,
            mitte,
            e.LaengeKm,
            new GeoLocation(e.MitteLat, e.MitteLon)));
        if (gesperrt)
        {
            vorhanden.Add(new VideoSperrStrecke
            {
                LaengeKm = laengeKm,
                MitteLat = mitte.Latitude,
                MitteLon = mitte.Longitude,
            });
        }
        stand.Sperren = vorhanden;
        // StreetViewGesucht is true exactly when at least one lock remains.
        stand.StreetViewGesucht = vorhanden.Count > 0;
        if (vorhanden.Count > 0) Speichere(sperrSchluessel, stand);
        else
        {
            // File.Delete does not throw when the file does not exist, so unlocking a route that
            // was never locked only does nothing.
            try { File.Delete(DateiFuer(sperrSchluessel)); }
            catch (Exception ex) { DebugLog.Write($"[Video] Sperre nicht geloescht: {ex.Message}"); }
        }
    }

    /// <summary>
    /// Sucht einen Eintrag desselben Namens mit ähnlicher Strecke
    /// (Länge innerhalb 10 %, Mitte innerhalb 2 km, Start/Ziel zusammen höchstens <paramref name="maxKm"/> km entfernt).
    /// Liefert den Eintrag mit dem geringsten Start-/Ziel-Abstand.
    /// </summary>
    public VideoBilderStand? SucheAehnlich(string name, GeoLocation start, GeoLocation ziel,
        double laengeKm, GeoLocation mitte, double maxKm = 5.0)
    {
        // Returns null straight away if any input is missing or the folder does not exist yet.
        if (start == null || ziel == null || mitte == null ||
            string.IsNullOrEmpty(name) || !Directory.Exists(_ordner)) return null;
        VideoBilderStand? treffer = null;
        double bestDist = double.PositiveInfinity;
        foreach (string f in Directory.EnumerateFiles(_ordner, "*.json"))
        {
            VideoBilderStand? stand;
            // Files that cannot be read or parsed are skipped without a log entry.
            try { stand = JsonSerializer.Deserialize<VideoBilderStand>(File.ReadAllText(f), Json); }
            catch (Exception) { continue; }
            // The name comparison is ordinal and case-sensitive.
            if (stand?.Schluessel == null || stand.Name != name) continue;
            // A candidate needs all seven coordinate and length values; if any one is missing, it
            // is skipped.
            if (stand.StartLat is not double sLat || stand.StartLon is not double sLon ||
                stand.ZielLat is not double zLat || stand.ZielLon is not double zLon ||
                stand.LaengeKm is not double sLen ||
                stand.MitteLat is not double mLat || stand.MitteLon is not double mLon) continue;
            var sMitte = new GeoLocation(mLat, mLon);
            if (!GleicheStrecke(laengeKm, mitte, sLen, sMitte)) continue;
            // Sum of the start and destination distances in km, e.g. 1.2 + 0.8 = 2.0, which is
            // within the default 5.0.
            double d = (start.DistanceTo(new GeoLocation(sLat, sLon)) +
                        ziel.DistanceTo(new GeoLocation(zLat, zLon))) / 1000.0;
            // Strict < keeps the first file found on a tie, and the order in which files are
            // listed is not fixed.
            if (d <= maxKm && d < bestDist) { bestDist = d; treffer = stand; }
        }
        return treffer;
    }

    /// <summary>
    /// Returns null when the file is missing or unreadable; errors are logged, not thrown.
    /// </summary>
    public VideoBilderStand? Lade(string elementSchluessel)
    {
        try
        {
            string datei = DateiFuer(elementSchluessel);
            if (!File.Exists(datei)) return null;
            // Zugriff verlängert die Lebensdauer beim Aufräumen.
            try { File.SetLastWriteTimeUtc(datei, DateTime.UtcNow); } catch { }
            return JsonSerializer.Deserialize<VideoBilderStand>(File.ReadAllText(datei), Json);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Video] Bildlisten nicht lesbar: {ex.Message}");
            return null;
        }
    }

    public void Speichere(string elementSchluessel, VideoBilderStand stand)
    {
        try
        {
            Directory.CreateDirectory(_ordner);
            // Overwrites any earlier file for the same key; write errors are only logged.
            File.WriteAllText(DateiFuer(elementSchluessel), JsonSerializer.Serialize(stand, Json));
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Video] Bildlisten nicht gespeichert: {ex.Message}");
        }
    }
}
