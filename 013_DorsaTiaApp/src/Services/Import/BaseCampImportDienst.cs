/*
 * Imports BaseCamp GDB data into the tour database through three entry points: a list of files,
 * raw bytes, or an already parsed store. Each entry point creates its own Zaehler, passes it to
 * Uebernimm and returns its snapshot as a BaseCampImportErgebnis. Uebernimm first adds the losses
 * reported by BaseCampUebersetzung and by the reader. It then imports the POIs and after them the
 * routes, with one progress counter running across both. AlsText turns the result into the message
 * lines.
 */
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Database;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Import;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Import;

/// <summary>
/// Übernimmt BaseCamp-Daten (Garmin-GDB) in die Tourdatenbank: die Wegpunkte als POIs, die Routen
/// als Routen, beide mit der Marke <see cref="BaseCampUebersetzung.Marke"/>. Bereits vorhandene
/// Routen und POIs werden übersprungen und nicht verändert.
/// </summary>
public sealed class BaseCampImportDienst
{
    private readonly TdDatabase _db;
    private readonly GpxDatabaseService _gpx;

    /// <summary>
    /// A null db throws at once. A null gpx service is replaced by one built on the same database,
    /// so routes and POIs go to the same store.
    /// </summary>
    public BaseCampImportDienst(TdDatabase db, GpxDatabaseService? gpx)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
        _gpx = gpx ?? new GpxDatabaseService(db);
    }

    /// <summary>Eine vorhandene Datei mit der Endung .gdb.</summary>
    public static bool IstGdbDatei(string? pfad) =>
        !string.IsNullOrEmpty(pfad)
        && string.Equals(Path.GetExtension(pfad), ".gdb", StringComparison.OrdinalIgnoreCase)
        && File.Exists(pfad);

    /// <summary>Liest und übernimmt jede Datei; eine nicht lesbare Datei wird als Fehler gemeldet.</summary>
    public BaseCampImportErgebnis Importiere(IReadOnlyList<string> dateien, IDatabaseProgress fortschritt)
    {
        // A single counter is shared by all files, so the result sums every file and collects
        // every file's errors.
        var summe = new Zaehler();
        foreach (string datei in dateien)
        {
            // If cancellation is requested inside Uebernimm, it returns early. This check then
            // stops the loop before the next file, and the partial counts are still returned.
            if (fortschritt.IsCancellationRequested) break;
            GdbBestand bestand;
            try
            {
                // Only IO, format and access errors are turned into per-file errors here. Any
                // other exception leaves Importiere.
                bestand = GarminGdb.Lies(File.ReadAllBytes(datei));
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
            {
                summe.Fehler.Add(Path.GetFileName(datei) + ": " + ex.Message);
                continue;
            }
            // Only the file name, not the full path, is stored as the source of each entry.
            Uebernimm(bestand, Path.GetFileName(datei), fortschritt, summe);
        }
        return summe.Ergebnis();
    }

    /// <summary>Übernimmt GDB-Daten, die nicht aus einer Datei kommen (z. B. eine Ziehgabe).</summary>
    public BaseCampImportErgebnis ImportiereBytes(byte[] daten, string herkunft, IDatabaseProgress fortschritt)
    {
        var summe = new Zaehler();
        try
        {
            // Reading and importing share one try block. A read failure adds one error line under
            // the given source name and imports nothing.
            Uebernimm(GarminGdb.Lies(daten), herkunft, fortschritt, summe);
        }
        catch (Exception ex) when (ex is InvalidDataException or ArgumentException)
        {
            summe.Fehler.Add(herkunft + ": " + ex.Message);
        }
        return summe.Ergebnis();
    }

    /// <summary>Übernimmt einen bereits gelesenen (und in der Vorschau ausgewählten) Bestand.</summary>
    public BaseCampImportErgebnis ImportiereBestand(GdbBestand bestand, string herkunft, IDatabaseProgress fortschritt)
    {
        var summe = new Zaehler();
        Uebernimm(bestand, herkunft, fortschritt, summe);
        return summe.Ergebnis();
    }

    private void Uebernimm(GdbBestand bestand, string herkunft, IDatabaseProgress fortschritt, Zaehler summe)
    {
        var umsetzung = BaseCampUebersetzung.Uebersetze(bestand);
        // These counters are added before the progress is opened, so they appear in the result
        // even if the import is cancelled right away.
        summe.UnvollstaendigeRouten += umsetzung.UnvollstaendigeRouten;
        summe.UngeleseneTracks += bestand.UebergangeneTrackSaetze;
        // Only routes that have points but no way geometry count here. For example, a route with 5
        // points and HatWegGeometrie false adds 1, while a route with 0 points adds nothing.
        summe.RoutenOhneGeometrie += bestand.Routen.Count(r => r.Punkte.Count > 0 && !r.HatWegGeometrie);

        // The total is POIs plus routes. With 3 POIs and 2 routes the total is 5, and schritt runs
        // from 1 to 5 across both loops.
        fortschritt.Open(Loc.Instance["Db_Text_ImportRunning"], umsetzung.Pois.Count + umsetzung.Routen.Count);
        int schritt = 0;

        foreach (var wegpunkt in umsetzung.Pois)
        {
            // Returning on cancel keeps every record imported so far in the database.
            if (fortschritt.IsCancellationRequested) return;
            fortschritt.Report(wegpunkt.Name ?? string.Empty, ++schritt);
            try
            {
                var eintrag = GpxPoiParser.FromWayPoint(wegpunkt);
                // A null entry is reported with the no-position text and is not imported.
                if (eintrag == null)
                {
                    summe.Fehler.Add((wegpunkt.Name ?? BaseCampInhalt.OhneNamen) + ": " + Loc.Instance["Bc_NoPosition"]);
                    continue;
                }
                eintrag.SourceFile = herkunft;
                // Vorhandene POIs bleiben unberührt: BaseCamp bringt nur Name und Lage mit.
                if (PoiImportService.FindSimilar(_db, eintrag) != null)
                {
                    summe.PoisUebersprungen++;
                    continue;
                }
                // A null return from Import is neither counted nor reported as an error.
                if (PoiImportService.Import(_db, eintrag, new PoiImportOptions()) != null)
                    summe.Pois++;
            }
            catch (Exception ex)
            {
                summe.Fehler.Add((wegpunkt.Name ?? BaseCampInhalt.OhneNamen) + ": " + ex.Message);
            }
        }

        foreach (var route in umsetzung.Routen)
        {
            if (fortschritt.IsCancellationRequested) return;
            fortschritt.Report(route.Name ?? string.Empty, ++schritt);
            try
            {
                var item = new RouteItemViewModel(route)
                {
                    GpxCreator = bestand.Erzeuger ?? string.Empty,
                    SourceFileName = herkunft
                };
                // Every result other than SkippedDuplicate and Failed counts as an imported route.
                switch (_gpx.AddRoute(item))
                {
                    case AddToDatabaseResult.SkippedDuplicate:
                        summe.RoutenUebersprungen++;
                        break;
                    case AddToDatabaseResult.Failed:
                        summe.Fehler.Add((route.Name ?? BaseCampInhalt.OhneNamen) + ": " + Loc.Instance["Db_Text_Error"]);
                        break;
                    default:
                        summe.Routen++;
                        break;
                }
            }
            catch (Exception ex)
            {
                summe.Fehler.Add((route.Name ?? BaseCampInhalt.OhneNamen) + ": " + ex.Message);
            }
        }
    }

    /// <summary>Zusammenfassung für die Meldung nach dem Import.</summary>
    public static string AlsText(BaseCampImportErgebnis ergebnis)
    {
        var zeilen = new List<string>
        {
            Loc.Instance["Db_Text_ImportFinished"],
            ergebnis.Routen + " " + Loc.Instance["Db_Text_RoutesImported"],
            ergebnis.Pois + " " + Loc.Instance["Db_Text_POIsImported"],
            (ergebnis.RoutenUebersprungen + ergebnis.PoisUebersprungen) + " " + Loc.Instance["Db_Text_Skipped"],
        };
        if (ergebnis.RoutenOhneGeometrie > 0)
            zeilen.Add(ergebnis.RoutenOhneGeometrie + " " + Loc.Instance["Bc_RoutesWithoutGeometry"]);
        if (ergebnis.UnvollstaendigeRouten > 0)
            zeilen.Add(ergebnis.UnvollstaendigeRouten + " " + Loc.Instance["Bc_IncompleteRoutes"]);
        if (ergebnis.UngeleseneTracks > 0)
            zeilen.Add(string.Format(Loc.Instance["Bc_Sel_TracksUnreadable"], ergebnis.UngeleseneTracks));
        // Per-item error lines follow the counts, in the order they occurred.
        zeilen.AddRange(ergebnis.Fehler);
        return string.Join(Environment.NewLine, zeilen);
    }

    private sealed class Zaehler
    {
        /// <summary>
        /// Counters for one import call, read only through Ergebnis.
        /// </summary>
        public int Routen, RoutenUebersprungen, Pois, PoisUebersprungen, RoutenOhneGeometrie, UnvollstaendigeRouten, UngeleseneTracks;
        public List<string> Fehler { get; } = new();

        public BaseCampImportErgebnis Ergebnis() => new(Routen, RoutenUebersprungen, Pois, PoisUebersprungen,
            RoutenOhneGeometrie, UnvollstaendigeRouten, UngeleseneTracks, Fehler);
    }
}
