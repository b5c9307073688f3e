#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.Services.Garage;

/// <summary>
/// Einmaliges Upgrade des Garage-Ordners auf v8. Erkennung:
/// der Marker <see cref="MarkerFileName"/> fehlt. Vorhandene Fahrzeuge werden
/// zuerst gesichert; schlägt die Sicherung fehl, unterbleibt das Upgrade.
/// </summary>
/// <remarks>
/// Ablauf bei Pro:
/// 1) die Vorlagen einlesen, ihre Symbole und Dateien in den Garage-Ordner kopieren;
/// 2) abschließende Nummern aus den Fahrzeugnamen entfernen;
/// 3) vorhandene Werksfahrzeuge übernehmen (Ausgangsprofil aus der Vorlage),
///    fehlende aus der Vorlage ergänzen;
/// 4) Alt-Vorlagen auf das neue Ausgangsprofil umhängen;
/// 5) fehlende Ausgangsprofile nach Fahrzeugtyp ersetzen;
/// 6) alle Fahrzeuge neu nummeriert schreiben.
/// Danach werden die Vorlagen sichergestellt und der Marker geschrieben.
/// </remarks>
public static class GarageUpgradeV8
{
    /// <summary>Die Marker-Datei im Garage-Ordner, die das abgeschlossene Upgrade
    /// anzeigt.</summary>
    public const string MarkerFileName = "garage-upgrade-v8.done";

    /// <summary>GUID der Camper-Vorlage.</summary>
    private const string CamperGuid = "241041fa-7c77-4001-a1af-362de6129d9d";

    /// <summary>Die GUIDs der Werksfahrzeuge in v8.</summary>
    public static readonly IReadOnlyList<string> FactoryGuidsV8 = new[]
    {
        "f1c5957b-647e-4d54-a946-4572d146dbbc",
        "f33a376f-60fd-43cc-b299-7655e054ca83",
        "241041fa-7c77-4001-a1af-362de6129d9d",
        "6b0e1a02-7d3c-4c1e-9a10-000000000001",
        "b07e6771-d829-4a60-a1d7-dbc99070484e",
        "6b0e1a02-7d3c-4c1e-9a10-000000000002",
        "6b0e1a02-7d3c-4c1e-9a10-000000000003",
        "6b0e1a02-7d3c-4c1e-9a10-000000000004",
        "708a288b-7bc3-4481-8454-9c26a5de37ea",
    };

    /// <summary>Alt-Vorlagen und das Ausgangsprofil, das sie in v8 bekommen.</summary>
    public static readonly IReadOnlyDictionary<string, string> LegacyFactoryRetarget =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["01e63062-1ee8-4a6d-9d37-10b09fc2e10a"] = "6b0e1a01-7d3c-4c1e-9a10-000000000001",
            ["0090de6a-54af-4694-805d-e5dbf4703f3b"] = "6b0e1a01-7d3c-4c1e-9a10-000000000001",
            ["bb3a3096-52c9-44bd-ba38-11bcabab49bd"] = "6b0e1a01-7d3c-4c1e-9a10-00000000000a",
        };

    /// <summary>Die alten Namen der Camper-Vorlage in den unterstützten Sprachen.</summary>
    private static readonly HashSet<string> AlteCamperNamen = new(StringComparer.OrdinalIgnoreCase)
    {
        "Camper", "Caravana", "Kampeerder", "露营者", "Кемпер", "キャンピングカー"
    };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        NewLine = "\r\n",
        // Unicode ungetrennt schreiben: Sonderzeichen erscheinen als UTF-8.
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new Td8DoubleConverter() }
    };

    /// <summary>Wurde der Ordner bereits auf v8 umgearbeitet?</summary>
    public static bool IsDone(string folder)
        => !string.IsNullOrWhiteSpace(folder)
           && File.Exists(Path.Combine(folder, MarkerFileName));

    /// <summary>Gehört die GUID zu einem Werksfahrzeug?</summary>
    public static bool IsFactoryGuid(string? guid)
        => guid != null && FactoryGuidsV8.Contains(guid, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Upgrade des Garage-Ordners auf v8. Liefert <c>true</c>, wenn das Upgrade
    /// gelaufen ist; <c>false</c> bei leerem Pfad, bereits erledigtem Upgrade oder
    /// fehlgeschlagener Sicherung.
    /// </summary>
    internal static bool Run(string garagenOrdner, bool isPro,
        IEnumerable<GarageSeeder.Vorlage> vorlagen,
        Func<string, bool> profilExistiert, string? produkt)
    {
        // Returns before any write when the marker already exists, so Run is idempotent once the
        // marker is written.
        if (string.IsNullOrWhiteSpace(garagenOrdner) || IsDone(garagenOrdner)) return false;
        Directory.CreateDirectory(garagenOrdner);

        // Only existing JSON files decide whether a backup is needed. An empty or new folder is
        // seeded without a backup or migration.
        var altVorhanden = Directory.EnumerateFiles(garagenOrdner, "*.json").ToList();
        var vorlageListe = vorlagen.ToList();

        // Sicherung vor jedem Schreiben; ohne Sicherung kein Upgrade.
        if (altVorhanden.Count > 0)
        {
            // The backup is mandatory. If it fails, nothing is written, no marker is set and the
            // upgrade is tried again next start.
            if (!RoutingProfileUpgradeV8.Sichern(garagenOrdner, !isPro))
                return false;

            if (isPro)
                MigrierePro(garagenOrdner, vorlageListe, profilExistiert);
        }

        // Fehlende Vorlagen ergänzen.
        GarageSeeder.Sicherstellen(garagenOrdner, vorlageListe);

        // Marker zuletzt: ein unterbrochenes Upgrade läuft beim nächsten Start erneut.
        try
        {
            string marker = Path.Combine(garagenOrdner, MarkerFileName);
            // Marker content: product and version, local time stamp, and "Pro" or "Free", each on
            // its own line.
            File.WriteAllText(marker,
                $"{produkt}\r\n{DateTime.Now:yyyy-MM-dd HH:mm:ss}\r\n{(isPro ? "Pro" : "Free")}\r\n");
        }
        catch (Exception ex)
        {
            DebugLog.Write("GarageUpgradeV8: Marker nicht schreibbar: " + ex.Message);
        }
        // Reports true even when the marker could not be written. In that case the upgrade runs
        // again next start.
        return true;
    }

    private static void MigrierePro(string ordner,
        List<GarageSeeder.Vorlage> vorlagen, Func<string, bool> profilExistiert)
    {
        // Vorhandene Fahrzeuge einlesen.
        var alt = new List<Vehicle>();
        // Only files that can be read take part in the migration. Unreadable files stay untouched
        // on disk.
        foreach (string path in Directory.EnumerateFiles(ordner, "*.json"))
        {
            var fahrzeug = GarageService.ReadFile(path);
            if (fahrzeug != null) alt.Add(fahrzeug);
        }

        var vorlageFahrzeuge = new Dictionary<string, Vehicle>(StringComparer.OrdinalIgnoreCase);
        string iconOrdner = Path.Combine(ordner, "Icons");
        Directory.CreateDirectory(iconOrdner);
        foreach (var v in vorlagen)
        {
            if (string.IsNullOrEmpty(v.Name)) continue;
            if (v.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                string? json = v.LiesText();
                if (json is null) continue;
                try
                {
                    var f = JsonSerializer.Deserialize<Vehicle>(
                        GarageSeeder.PfadeUmschreiben(json, ordner), JsonOptions);
                    // Templates are keyed by GUID without regard to case. A later template with
                    // the same GUID replaces an earlier one.
                    if (f?.GUID != null) vorlageFahrzeuge[f.GUID] = f;
                }
                catch (Exception ex)
                {
                    DebugLog.Write("GarageUpgradeV8: Vorlage " + v.Name + ": " + ex.Message);
                }
            }
            else
            {
                // Symbole in den Icons-Ordner, andere Dateien in den Garage-Ordner;
                // vorhandene Dateien bleiben erhalten.
                string dest = Path.Combine(v.IstSymbol ? iconOrdner : ordner, v.Name);
                // Existing icons and files are never overwritten, so user-changed copies survive.
                if (File.Exists(dest)) continue;
                try
                {
                    using var input = v.Oeffne();
                    if (input is null) continue;
                    using var output = File.Create(dest);
                    input.CopyTo(output);
                }
                catch (Exception ex)
                {
                    DebugLog.Write("GarageUpgradeV8: " + v.Name + ": " + ex.Message);
                }
            }
        }

        // Abschließende Nummern aus den Namen entfernen.
        foreach (var f in alt)
            StripNumbers(f);

        // Werksfahrzeuge: vorhandene übernehmen, fehlende aus der Vorlage ergänzen.
        var factory = new List<Vehicle>();
        // Walking the fixed GUID list makes the order of factory vehicles that list's order, not
        // their old SortingIds.
        foreach (string guid in FactoryGuidsV8)
        {
            vorlageFahrzeuge.TryGetValue(guid, out var vorlage);

            var alter = alt.FirstOrDefault(f =>
                string.Equals(f.GUID, guid, StringComparison.OrdinalIgnoreCase));
            if (alter != null)
            {
                // Removing the vehicle from alt keeps it out of the legacy and own-vehicle groups
                // below.
                alt.Remove(alter);
                if (vorlage != null)
                {
                    // Ausgangsprofil aus der Vorlage übernehmen.
                    alter.DefaultRoutingProfileGUID = vorlage.DefaultRoutingProfileGUID;
                    if (string.Equals(guid, CamperGuid, StringComparison.OrdinalIgnoreCase))
                        BenenneCamperUm(alter, vorlage);
                }
                factory.Add(alter);
            }
            else if (vorlage != null)
            {
                // The template instance itself is added, so a factory vehicle the user deleted is
                // restored.
                factory.Add(vorlage);
            }
        }

        // Alt-Vorlagen auf das neue Ausgangsprofil umhängen.
        var ablösend = alt
            .Where(v => v.GUID != null && LegacyFactoryRetarget.ContainsKey(v.GUID))
            .OrderBy(v => v.SortingId ?? int.MaxValue)
            .ToList();
        foreach (var f in ablösend)
        {
            // The key is guaranteed by the Where filter above.
            f.DefaultRoutingProfileGUID = LegacyFactoryRetarget[f.GUID!];
            alt.Remove(f);
        }

        // Übrige eigene Fahrzeuge in ihrer bisherigen Reihenfolge.
        var rest = alt.OrderBy(v => v.SortingId ?? int.MaxValue).ToList();

        // Neue Reihenfolge: eigene Fahrzeuge, Werksfahrzeuge, Alt-Vorlagen.
        var serial = new List<Vehicle>();
        serial.AddRange(rest);
        serial.AddRange(factory);
        serial.AddRange(ablösend);

        // Fehlt das Ausgangsprofil, das Standardprofil des Fahrzeugtyps setzen.
        foreach (var f in serial)
        {
            // A vehicle with no profile set is left without one. Only a set profile whose file is
            // missing is replaced by the type default.
            if (!string.IsNullOrWhiteSpace(f.DefaultRoutingProfileGUID)
                && !profilExistiert(f.DefaultRoutingProfileGUID!))
            {
                f.DefaultRoutingProfileGUID = ProfilFuerTyp(f.VehicleType);
            }
        }

        // SortingIds become 0..n-1 in the order own vehicles, factory vehicles, legacy templates.
        // A failed write leaves that vehicle's old file in place.
        for (int i = 0; i < serial.Count; i++)
        {
            serial[i].SortingId = i;
            try
            {
                File.WriteAllText(Path.Combine(ordner, serial[i].FileName),
                    JsonSerializer.Serialize(serial[i], JsonOptions));
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageUpgradeV8: " + serial[i].GUID + ": " + ex.Message);
            }
        }
    }

    /// <summary>Das Standard-Routingprofil je Fahrzeugtyp in v8.</summary>
    public static string? ProfilFuerTyp(VehicleTypeEnum typ) => typ switch
    {
        VehicleTypeEnum.Motorbike => "6b0e1a01-7d3c-4c1e-9a10-000000000001",
        VehicleTypeEnum.Bus or VehicleTypeEnum.Car => "6b0e1a01-7d3c-4c1e-9a10-000000000002",
        VehicleTypeEnum.RV => "6b0e1a01-7d3c-4c1e-9a10-000000000003",
        VehicleTypeEnum.Van or VehicleTypeEnum.Truck => "6b0e1a01-7d3c-4c1e-9a10-000000000004",
        VehicleTypeEnum.Bicycle => "6b0e1a01-7d3c-4c1e-9a10-000000000005",
        VehicleTypeEnum.Walking => "6b0e1a01-7d3c-4c1e-9a10-000000000009",
        _ => "6b0e1a01-7d3c-4c1e-9a10-00000000000a",
    };

    /// <summary>Entfernt abschließende Nummern aus dem Anzeigenamen und den
    /// kulturspezifischen Namen. <c>true</c>, wenn mindestens ein Name
    /// geändert wurde.</summary>
    public static bool StripNumbers(Vehicle v)
    {
        bool veraendert = false;

        // Stripping is applied to the display name and to each culture name separately. A name
        // without a trailing number is left unchanged.
        string grund = RoutingProfilePinning.StripNumber(v.DisplayName);
        if (grund != v.DisplayName)
        {
            v.DisplayName = grund;
            veraendert = true;
        }
        foreach (var kultur in Vehicle.DisplayNameCultureSuffixes)
        {
            string wert = v.GetDisplayName(kultur);
            string neu = RoutingProfilePinning.StripNumber(wert);
            if (neu != wert)
            {
                v.SetDisplayName(kultur, neu);
                veraendert = true;
            }
        }
        return veraendert;
    }

    /// <summary>Ersetzt die alten Camper-Namen durch die Namen der Vorlage;
    /// vom Benutzer geänderte Namen bleiben erhalten.</summary>
    private static void BenenneCamperUm(Vehicle ist, Vehicle vorlage)
    {
        // Names are compared case-insensitively against the known old names, so any other name the
        // user chose is kept.
        if (ist.DisplayName != null && AlteCamperNamen.Contains(ist.DisplayName))
            ist.DisplayName = vorlage.DisplayName;
        foreach (var kultur in Vehicle.DisplayNameCultureSuffixes)
        {
            string? istWert = ist.GetDisplayName(kultur);
            if (istWert != null && AlteCamperNamen.Contains(istWert))
                ist.SetDisplayName(kultur, vorlage.GetDisplayName(kultur));
        }
    }
}
