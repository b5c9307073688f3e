/*
 * Reads contact files, turns each contact into a POI import item carrying the chosen type and
 * category names, fills in missing coordinates by geocoding the address, optionally drops items
 * whose name and address already exist, and hands the rest one at a time to
 * PoiImportService.Import. The short overload only pulls the database, geocoder and duplicate
 * setting from the app container and delegates to the full overload, which does all the work.
 * Paths are filtered by extension first, so unsupported files are dropped silently and not counted
 * in the progress. Read errors and per-contact errors are logged and skipped, and the result
 * counts only items for which the importer returned a non-null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Contacts;

/// <summary>
/// Import von Kontakten aus .vcf (vCard) und .msg (Outlook) als Points of
/// Interest. Kontakte ohne Koordinaten werden geokodiert, vorhandene POIs
/// (gleicher Name und gleiche Adresse) optional übersprungen; das Anlegen macht
/// <see cref="DorsaTia.App.Services.Pois.PoiImportService.Import"/>.
/// </summary>
public static class ContactImportService
{
    /// <summary>Unterstützte Kontaktdatei-Endungen (Kleinschreibung, mit Punkt).</summary>
    public static readonly string[] SupportedExtensions = { ".vcf", ".msg" };

    /// <summary>Ob der Pfad eine unterstützte Kontakt-Datei ist (Endung prüfen).</summary>
    public static bool IsContactFile(string pfad) =>
        !string.IsNullOrWhiteSpace(pfad)
        && SupportedExtensions.Contains(Path.GetExtension(pfad).ToLowerInvariant());

    /// <summary>Importiert alle Kontaktdateien und löst Datenbank, Geokodierung und
    /// Einstellungen aus dem App-DI-Container auf.</summary>
    public static Task<int> ImportAsync(
        IReadOnlyList<string> dateien, int poiTypId, int poiKategorieId,
        IProgress<string>? fortschritt = null, CancellationToken abbruch = default)
    {
        // Without a database nothing can be stored, so the import ends with zero and no exception;
        // a missing geocoder, by contrast, is tolerated and handled per contact.
        var db = App.Services?.GetService<TdDatabase>();
        if (db == null)
        {
            DebugLog.Write("ContactImportService: keine Datenbank — Import abgebrochen.");
            return Task.FromResult(0);
        }
        var geo = App.Services?.GetService<IGeocodingService>();
        // When there is no settings service, or the container itself is null, duplicate skipping
        // defaults to on.
        bool duplikateUeberspringen = App.Services?.GetService<ISettingsService>()
            ?.Get("IsSkipDuplicatePOIsEnabled", true) ?? true;
        return ImportAsync(db, geo, dateien, poiTypId, poiKategorieId,
            duplikateUeberspringen, fortschritt, abbruch);
    }

    public static async Task<int> ImportAsync(
        TdDatabase db, IGeocodingService? geo, IReadOnlyList<string> dateien,
        int poiTypId, int poiKategorieId, bool dublettenUeberspringen = true,
        IProgress<string>? fortschritt = null, CancellationToken abbruch = default)
    {
        // A null or empty list returns 0 before any localization or database lookup happens.
        if (dateien == null || dateien.Count == 0) return 0;

        // The same localized text is the fallback for both an unknown type id and an unknown
        // category id.
        string unknown = Loc.Instance["Ct_Text_Contact"];
        string typName = db.PoiTypes.Get(poiTypId)?.Name ?? unknown;
        string kategorieName = db.PoiCategories.Get(poiKategorieId)?.Name ?? unknown;

        // Die Dublettenprüfung passiert unten selbst, erst nach der Geokodierung.
        var optionen = new PoiImportOptions
        {
            SkipDuplicates = false,
            DefaultTypeName = typName,
            DefaultCategoryName = kategorieName
        };

        // The total is taken after filtering, so with three paths of which one is a .txt, progress
        // reports 1/2 and 2/2.
        var kontaktdateien = dateien.Where(IsContactFile).ToList();
        int anzahl = kontaktdateien.Count;
        int angelegt = 0;
        int index = 0;
        string vorlage = Loc.Instance["Ct_Progress_ReadingContacts"];

        foreach (string datei in kontaktdateien)
        {
            // Cancellation is only checked between files and between contacts; breaking out
            // returns the count created so far instead of throwing.
            if (abbruch.IsCancellationRequested) break;
            fortschritt?.Report($"{vorlage}... {++index}/{anzahl}");

            List<PoiImportItem> kontakte;
            try
            {
                // Anything that is not .vcf here must be .msg, because IsContactFile admitted only
                // those two; a .vcf may yield several contacts, a .msg at most one, which Einzeln
                // wraps into a list.
                kontakte = Path.GetExtension(datei).Equals(".vcf", StringComparison.OrdinalIgnoreCase)
                    ? ContactPoiReader.ReadVCardFile(datei)
                    : Einzeln(ContactPoiReader.ReadMsgFile(datei));
            }
            catch (Exception e)
            {
                DebugLog.Write(
                    $"ContactImportService: '{datei}' konnte nicht gelesen werden: {e.Message}");
                // An unreadable file is logged and skipped, and the remaining files are still
                // processed.
                continue;
            }

            foreach (var element in kontakte)
            {
                if (abbruch.IsCancellationRequested) break;
                try
                {
                    // The names looked up from the database overwrite whatever the reader put on
                    // the item.
                    element.TypeName = typName;
                    element.CategoryName = kategorieName;

                    // Kontakte ohne Koordinaten: ERST geocodieren, DANN prüfen, ob es den
                    // POI (gleicher Name + gleiche Adresse) schon gibt — ohne das würde die
                    // Adresse der Prüfung fehlen und ein erneuter Import täte nichts.
                    if (!element.HasLocation)
                    {
                        // A contact whose geocoding fails is dropped without being imported; this
                        // covers no geocoder, a blank address, no hit or an exception.
                        if (!await GeokodierenAsync(element, geo, abbruch)) continue;
                    }

                    if (dublettenUeberspringen && IstBereitsVorhanden(db, element)) continue;

                    // Duplicate skipping is switched off in optionen, because the check above
                    // already ran with the geocoded address.
                    if (PoiImportService.Import(db, element, optionen) != null) angelegt++;
                }
                catch (Exception e)
                {
                    // An error on one contact skips only that contact; later contacts in the same
                    // file are still tried.
                    DebugLog.Write(
                        $"ContactImportService: Kontakt aus '{datei}' übersprungen: {e.Message}");
                }
            }
        }
        return angelegt;
    }

    /// <summary>
    /// Turns the optional single .msg result into a list of zero or one items, so both file kinds
    /// share one loop.
    /// </summary>
    private static List<PoiImportItem> Einzeln(PoiImportItem? element) =>
        element != null ? new List<PoiImportItem> { element } : new List<PoiImportItem>();

    /// <summary>
    /// Takes the coordinates of the first search hit, then replaces the address with the reverse
    /// lookup's display name when it is not blank. Because Address is overwritten, the later
    /// duplicate check compares against that resolved text. Returns true only if the item then has
    /// a location.
    /// </summary>
    private static async Task<bool> GeokodierenAsync(
        PoiImportItem element, IGeocodingService? geo, CancellationToken abbruch)
    {
        if (geo == null || string.IsNullOrWhiteSpace(element.Address)) return false;
        try
        {
            var treffer = await geo.SearchAsync(element.Address, abbruch);
            var ziel = treffer?.FirstOrDefault();
            if (ziel == null) return false;

            // The coordinates stay on the item even if the reverse lookup below throws, but false
            // is returned, so the item is still not imported.
            element.Latitude = ziel.Location.Latitude;
            element.Longitude = ziel.Location.Longitude;

            var rueck = await geo.ReverseAsync(element.Latitude, element.Longitude, abbruch);
            if (!string.IsNullOrWhiteSpace(rueck?.DisplayName))
                element.Address = rueck!.DisplayName; // vollständige, aufgelöste Adresse

            return element.HasLocation;
        }
        catch (Exception e)
        {
            DebugLog.Write(
                $"ContactImportService: Geokodierung von '{element.Address}' fehlgeschlagen: {e.Message}");
            return false;
        }
    }

    /// <summary>POI mit gleichem Namen UND gleicher Adresse schon vorhanden?</summary>
    private static bool IstBereitsVorhanden(TdDatabase db, PoiImportItem element) =>
        db.Pois.Query("Name=@n", new Dictionary<string, object?> { ["@n"] = element.Name ?? string.Empty },
                "Name COLLATE NOCASE")
            .Any(p => string.Equals(p.Address ?? string.Empty, element.Address ?? string.Empty,
                StringComparison.Ordinal));
}
