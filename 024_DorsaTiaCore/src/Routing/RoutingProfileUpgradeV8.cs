using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Upgrade v7 → v8 der Routingprofile, genau einmal je Ordner (Marker-Datei):
///
///   - Pro: erst die Werks-Profile in der Reihenfolge der v8-Liste, dann die
///     übrigen Profile, das am Ende angepinnte Profil zuletzt; alle bekommen
///     neue SortingIds (0 bis n-1).
///   - Free: die vorhandenen Profile werden durch die Werks-Profile ersetzt,
///     SortingId 0 bis n-1.
///   - Einheit: eine leere RoutingDistanceUnit wird mit "km" gefüllt (Pro).
///
/// Vor der Migration wird der Ordner gesichert.
/// </summary>
public static class RoutingProfileUpgradeV8
{
    /// <summary>
    /// KopiereRekursiv skips backup files by the suffix "-upgrade-v8.done". If this name changes,
    /// it must keep that suffix, or the marker gets copied into the backup.
    /// </summary>
    public const string MarkerFileName = "routingprofiles-upgrade-v8.done";

    /// <summary>
    /// Unterordner neben den Profilen, in den der gesamte Ordner rekursiv kopiert wird –
    /// Rückwärtssicherung vor der Migration.
    /// </summary>
    public const string BackupFolderName = "_Sicherung-vor-v8";

    /// <summary>Prüft, ob für den Ordner bereits das Upgrade erfolgt ist.</summary>
    public static bool IsDone(string folder)
        => !string.IsNullOrWhiteSpace(folder) && File.Exists(Path.Combine(folder, MarkerFileName));

    /// <summary>
    /// Führt das Upgrade durch, falls nötig. Liefert true nach erfolgter Migration;
    /// false, wenn das Upgrade bereits erfolgt ist oder die Sicherung fehlschlug
    /// (dann bleibt alles, wie es ist).
    /// </summary>
    internal static bool Run(RoutingProfileStore store, bool isPro, string produkt)
    {
        string folder = store.Folder;
        if (IsDone(folder))
            return false;

        // Erst sichern – nur bei Erfolg wird migriert.
        if (!Sichern(folder, verschiebeProfile: !isPro))
            return false; // Sicherung nicht möglich → alles bleibt wie es ist

        // This is the store's live list, so clearing and refilling it below changes the store
        // directly, not a copy.
        List<RoutingProfile?> profile = store.ProfilesIntern;
        List<RoutingProfile?> bekannt = RoutingProfileStore.WerksProfile();

        // In Free, Sichern has already moved the top-level JSON profiles into the backup folder.
        // Only the factory profiles saved here remain on disk.
        if (!isPro)
        {
            // Free: die Werks-Profile ersetzen die vorhandenen.
            profile.Clear();
            for (int i = 0; i < bekannt.Count; i++)
            {
                // The SortingId comes from the position in the factory list, so the factory order
                // is also the display order.
                bekannt[i]!.SortingId = i;
                profile.Add(bekannt[i]);
                store.Save(bekannt[i]!);
            }
        }
        else
        {
            // Pro: nach bisheriger SortingId sortieren, die Nummern entfernen.
            List<RoutingProfile?> sortiert = profile.OrderBy(p => p!.SortingId ?? int.MaxValue).ToList();
            // Numbers are stripped after sorting, so the old SortingId order survives as list
            // order.
            foreach (RoutingProfile? p in sortiert)
                RoutingProfilePinning.StripNumbers(p);

            // Erst die Werks-Profile in der Reihenfolge der v8-Liste, danach alle
            // übrigen in der vorhandenen Reihenfolge.
            List<RoutingProfile?> neueListe = new();

            foreach (string guid in RoutingProfilePinning.FactoryGuidsV8)
            {
                RoutingProfile? vorhanden = sortiert.FirstOrDefault(p =>
                    string.Equals(p!.GUID, guid, StringComparison.OrdinalIgnoreCase));
                if (vorhanden != null)
                {
                    // Taking the match out of sortiert leaves only non-factory profiles there, so
                    // no profile is added twice.
                    sortiert.Remove(vorhanden);
                    neueListe.Add(vorhanden);
                    continue;
                }

                // Fehlendes Werks-Profil wird aus der Werksliste ergänzt.
                RoutingProfile? ersatz = bekannt.FirstOrDefault(w =>
                    string.Equals(w!.GUID, guid, StringComparison.OrdinalIgnoreCase));
                // A GUID found neither on disk nor in the factory list is skipped, so neueListe
                // can be shorter than FactoryGuidsV8.
                if (ersatz != null)
                    neueListe.Add(ersatz);
            }

            // Das am Ende angepinnte Profil: das vorhandene, sonst das aus der Werksliste.
            RoutingProfile? amEndeGepinnt = sortiert.FirstOrDefault(p =>
                RoutingProfilePinning.PinOf(p) == RoutingProfilePin.Last);
            // The last-pinned profile is looked up only among the profiles not already placed as
            // factory profiles.
            if (amEndeGepinnt != null)
            {
                sortiert.Remove(amEndeGepinnt);
            }
            else
            {
                amEndeGepinnt = bekannt.FirstOrDefault(w =>
                    RoutingProfilePinning.PinOf(w) == RoutingProfilePin.Last);
            }

            profile.Clear();
            profile.AddRange(neueListe);
            profile.AddRange(sortiert);
            if (amEndeGepinnt != null)
                profile.Add(amEndeGepinnt);
            // SortingIds are renumbered without gaps. For example, 3 factory profiles, 2 others
            // and the pinned one get 0 to 5.
            for (int i = 0; i < profile.Count; i++)
                profile[i]!.SortingId = i;

            // Fehlende Einheit mit km füllen, dann speichern.
            foreach (RoutingProfile? p in profile)
            {
                // Null entries are not expected here; the null-forgiving operator would let a null
                // throw.
                if (string.IsNullOrEmpty(p!.RoutingDistanceUnit))
                    p.RoutingDistanceUnit = "km";
                store.Save(p!);
            }
        }

        // Marker zum Schluss – bricht der Durchlauf vorher ab, holt der nächste
        // Start ihn nach.
        try
        {
            string marker = Path.Combine(folder, MarkerFileName);
            // The marker is written only after every profile is saved. If writing it fails, the
            // next start runs the whole upgrade again, including another backup.
            File.WriteAllText(marker, $"{produkt}\r\n{DateTime.Now:yyyy-MM-dd HH:mm:ss}\r\n{(isPro ? "Pro" : "Free")}\r\n");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("RoutingProfileUpgradeV8: Marker nicht schreibbar: " + ex.Message);
        }
        Trace.WriteLine($"RoutingProfileUpgradeV8: Profile migriert ({(isPro ? "Pro" : "Free")}), {profile.Count} Profile.");
        return true;
    }

    /// <summary>
    /// Kopiert den gesamten Ordner rekursiv in den Unterordner
    /// <see cref="BackupFolderName"/> (Unterordner bleiben Unterordner). Bereits
    /// vorhandene Dateien im Sicherungsordner werden nicht überschrieben, die neue
    /// Datei bekommt einen Zusatz im Namen. Der Sicherungsordner selbst und die
    /// eigenen Marker werden übersprungen. Liefert false, wenn die Sicherung fehlschlägt.
    /// </summary>
    /// <param name="verschiebeProfile">
    /// true in der Free-Variante: JSON-Dateien direkt im Ordner werden <b>verschoben</b>
    /// (nicht kopiert), damit die alten Profile nur noch im Sicherungsordner liegen.
    /// In Unterordnern wird nur kopiert.
    /// </param>
    public static bool Sichern(string folder, bool verschiebeProfile)
    {
        try
        {
            // The profile folder is created first, so the backup also works when it doesn't exist
            // yet.
            Directory.CreateDirectory(folder);
            string ziel = Path.Combine(folder, BackupFolderName);
            Directory.CreateDirectory(ziel);
            KopiereRekursiv(folder, ziel, ziel, verschiebeProfile);
            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Upgrade v8: Sicherung von '{folder}' fehlgeschlagen: {ex.Message}");
            return false;
        }
    }

    /// <param name="ausser">Der Sicherungsordner – er selbst wird nicht mit sich selbst genommen.</param>
    /// <param name="verschiebeJsonObenImUrsprung">nur auf der obersten Ebene: die
    /// JSON-Dateien dort verschieben statt kopieren (siehe Sichern).</param>
    private static void KopiereRekursiv(string quelle, string ziel, string ausser, bool verschiebeJsonObenImUrsprung)
    {
        foreach (string datei in Directory.EnumerateFiles(quelle))
        {
            string iAnfang = Path.GetFileName(datei);

            // Nur die eigenen Marker fortlassen (Versionskennung im Namen).
            // Fremde *.done kommen mit.
            if (iAnfang.EndsWith("-upgrade-v8.done", StringComparison.OrdinalIgnoreCase))
                continue;

            // Files already in the backup are never overwritten. A second backup of "a.json"
            // becomes "a-2.json".
            string iZiel = FreierName(Path.Combine(ziel, iAnfang));
            if (verschiebeJsonObenImUrsprung && iAnfang.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                File.Move(datei, iZiel);
            else
                File.Copy(datei, iZiel);
        }
        foreach (string iUnterordner in Directory.EnumerateDirectories(quelle))
        {
            // The backup folder lies inside the source folder. Without this skip, the recursion
            // would copy the backup into itself.
            if (string.Equals(Path.GetFullPath(iUnterordner).TrimEnd('\\', '/'),
                              Path.GetFullPath(ausser).TrimEnd('\\', '/'),
                              StringComparison.OrdinalIgnoreCase))
                continue;
            string iZielOrdner = Path.Combine(ziel, Path.GetFileName(iUnterordner));
            Directory.CreateDirectory(iZielOrdner);
            // Passing false means JSON files are moved only at the top level; files in subfolders
            // are always copied.
            KopiereRekursiv(iUnterordner, iZielOrdner, ausser, false);
        }
    }

    private static string FreierName(string wunsch)
    {
        if (!File.Exists(wunsch))
            return wunsch;
        string iOrdner = Path.GetDirectoryName(wunsch)!;
        string iStamm = Path.GetFileNameWithoutExtension(wunsch);
        string iEndung = Path.GetExtension(wunsch);
        // Suffixes -2 through -999 are tried in turn; after that a GUID suffix avoids a clash.
        for (int i = 2; i < 1000; i++)
        {
            string iVersuch = Path.Combine(iOrdner, $"{iStamm}-{i}{iEndung}");
            if (!File.Exists(iVersuch))
                return iVersuch;
        }
        return Path.Combine(iOrdner, $"{iStamm}-{Guid.NewGuid():N}{iEndung}");
    }
}
