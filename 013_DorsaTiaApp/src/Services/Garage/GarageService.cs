#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Garage;

/// <summary>
/// Fahrzeug-Garage einer Installation: je ein JSON pro
/// Fahrzeug im Ordner <c>Garage</c> des Datenverzeichnisses.
/// Fehlende Vorlagen werden bei jedem Laden ergänzt
/// (<see cref="GarageSeeder"/>).
/// </summary>
public sealed class GarageService
{
    /// <summary>Settings-Key der aktiven Fahrzeug-GUID.</summary>
    public const string CurrentVehicleGuidKey = "CurrentVehicleGuid";

    private readonly ISettingsService _settings;
    private static GarageService? _current;
    private Vehicle? _selectedVehicle;
    private bool _loaded;

    /// Serialisierung der Fahrzeug-Dateien.
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        NewLine = "\r\n",
        // Unicode ungetrennt schreiben: Sonderzeichen erscheinen als UTF-8.
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new Td8DoubleConverter() }
    };

    /// Die Fahrzeuge in der Reihenfolge der Auswahl-Liste.
    public ObservableCollection<Vehicle> Vehicles { get; } = new();

    public GarageService(ISettingsService settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>Die App-weite Garage. Wird beim ersten Zugriff mit dem
    /// <see cref="ISettingsService"/> aus dem DI-Container angelegt und
    /// geladen.</summary>
    public static GarageService Current
    {
        get
        {
            // Lazy creation without a lock assumes first access happens on one thread. The
            // instance is loaded before it is returned.
            if (_current is not null) return _current;
            var settings = App.Services?.GetService(
                typeof(ISettingsService)) as ISettingsService
                ?? throw new InvalidOperationException(
                    "GarageService: kein ISettingsService verfügbar.");
            _current = new GarageService(settings);
            _current.Load();
            return _current;
        }
    }

    /// <summary>Setzt die App-weite Garage auf eine Test-Instanz.</summary>
    internal static void SetCurrentForTests(GarageService instance) => _current = instance;

    /// Garage-Ordner im Datenverzeichnis; legt ihn an.
    public static string GarageFolder =>
        Ensure(Path.Combine(TdPaths.DataFolder, "Garage"));

    /// Ordner der Fahrzeug-Symbole im Garage-Ordner; legt ihn an.
    public static string GarageIconsFolder =>
        Ensure(Path.Combine(GarageFolder, "Icons"));

    private static string Ensure(string path)
    {
        Directory.CreateDirectory(path);
        return path;
    }

    /// Ob mindestens ein Fahrzeug in der Garage vorhanden ist.
    public bool HasVehicles => Vehicles.Count > 0;

    /// Nachdem ein anderes Fahrzeug ausgewählt wurde.
    public event Action<Vehicle?>? SelectedVehicleChanged;

    /// Nachdem die Sammlung der Fahrzeuge neu geladen oder geändert wurde.
    public event Action? VehiclesChanged;

    /// Das aktuell verwendete Fahrzeug (aus <c>CurrentVehicleGuid</c>); das erste,
    /// wenn keines gesetzt oder die GUID nicht (mehr) bekannt ist.
    public Vehicle? SelectedVehicle
    {
        get
        {
            if (_selectedVehicle is null)
            {
                string? guid = _settings.Get<string?>(CurrentVehicleGuidKey, null);
                // An unknown or deleted GUID falls back to the first vehicle. The fallback is
                // cached but not written back to the settings.
                _selectedVehicle = string.IsNullOrEmpty(guid)
                    ? Vehicles.FirstOrDefault()
                    : Vehicles.FirstOrDefault(v =>
                          string.Equals(v.GUID, guid, StringComparison.OrdinalIgnoreCase))
                      ?? Vehicles.FirstOrDefault();
            }
            return _selectedVehicle;
        }
        set
        {
            // Assigning the same instance again neither writes the settings nor raises the event.
            // A different instance with the same GUID still does both.
            if (ReferenceEquals(_selectedVehicle, value)) return;
            _selectedVehicle = value;
            // A null value is stored as an empty string, which the getter treats as "no selection"
            // and resolves to the first vehicle.
            _settings.Set(CurrentVehicleGuidKey, value?.GUID ?? string.Empty);
            _settings.Save();
            SelectedVehicleChanged?.Invoke(value);
        }
    }

    /// <summary>Den Garage-Ordner laden; führt vorher bei Bedarf das
    /// v8-Upgrade aus und ergänzt fehlende Vorlagen.</summary>
    public void Load()
    {
        // The flag is set before any work, so EnsureLoaded does not retry a load that threw or
        // only partly succeeded.
        _loaded = true;
        Vehicles.Clear();

        try
        {
            string ordner = GarageFolder;
            if (!GarageUpgradeV8.IsDone(ordner))
            {
                // Without a known local license state the upgrade takes the free path, so the Pro
                // migration of existing vehicles runs only when the state is known and not free.
                var freeFlanke = LicenseManager.LocalProState(_settings) ?? true;
                string profilOrdner = Path.Combine(TdPaths.DataFolder, "RoutingProfiles");
                // Any exception here is only logged and loading continues. The marker is then not
                // written by this call, so the upgrade is tried again on the next Load.
                GarageUpgradeV8.Run(ordner, freeFlanke,
                    GarageSeeder.AssetsAlsVorlagen(),
                    guid => File.Exists(Path.Combine(profilOrdner, guid + ".json")),
                    produkt: "TD-Mac " + typeof(GarageService).Assembly.GetName().Version?.ToString(3));
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService: Upgrade v8 fehlgeschlagen: {ex}");
        }

        // This runs on every load, after the upgrade, so templates deleted by the user come back
        // each time.
        GarageSeeder.Sicherstellen(GarageFolder);

        var all = new List<Vehicle>();
        try
        {
            foreach (string file in Directory.EnumerateFiles(GarageFolder, "*.json"))
            {
                var vehicle = ReadFile(file);
                if (vehicle != null) all.Add(vehicle);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService.Load failed: {ex}");
        }

        // Vehicles without a SortingId go after all numbered ones. Ties are ordered by display
        // name, ignoring case in the current culture.
        foreach (var vehicle in all
                     .OrderBy(v => v.SortingId ?? int.MaxValue)
                     .ThenBy(v => v.DisplayNameOrFallback, StringComparer.CurrentCultureIgnoreCase))
        {
            Vehicles.Add(vehicle);
        }

        // A failed folder scan or only unreadable files still leave exactly one vehicle. That
        // vehicle is saved, so it is read from disk on the next load.
        if (Vehicles.Count == 0)
        {
            // Zur Sicherheit: ohne lesbares Fahrzeug ein Standardfahrzeug anlegen.
            var seed = CreateDefaultVehicle();
            Vehicles.Add(seed);
            Save(seed);
        }

        // Clearing the cached selection makes the next SelectedVehicle read resolve the stored
        // GUID against the new list instances. Old references would no longer be in Vehicles.
        _selectedVehicle = null;          // ggf. neu aus Settings lösen
        VehiclesChanged?.Invoke();
    }

    /// Lädt die Garage, falls das noch nicht geschehen ist.
    public void EnsureLoaded()
    {
        if (!_loaded) Load();
    }

    /// Eine Fahrzeug-Datei lesen: das Fahrzeug, oder <c>null</c> wenn sie unlesbar ist.
    /// Fehlt die GUID, wird der Dateiname verwendet.
    public static Vehicle? ReadFile(string path)
    {
        try
        {
            string json = File.ReadAllText(path);
            var vehicle = JsonSerializer.Deserialize<Vehicle>(json, JsonOptions);
            if (vehicle is null) return null;
            // A file without a GUID takes its file name, e.g. "abc.json" gives GUID "abc", so two
            // such files stay distinct.
            if (string.IsNullOrWhiteSpace(vehicle.GUID))
                vehicle.GUID = Path.GetFileNameWithoutExtension(path);
            // Werte in metrische Einheiten umrechnen.
            FahrzeugEinheiten.AufMetrisch(vehicle);
            return vehicle;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService.ReadFile('{path}') failed: {ex}");
            // Unreadable or malformed files give null and are skipped by the callers instead of
            // aborting the load.
            return null;
        }
    }

    /// Speichern eines Fahrzeugs im Garage-Ordner.
    public void Save(Vehicle? vehicle)
    {
        if (vehicle is null) return;
        try
        {
            // Symbol-Pfad auf den aktuellen Icons-Ordner setzen.
            RefreshIconSource(vehicle);

            // The file name comes from the vehicle, so saving again overwrites the same file
            // rather than creating a new one.
            string path = Path.Combine(GarageFolder, vehicle.FileName);
            File.WriteAllText(path, JsonSerializer.Serialize(vehicle, JsonOptions));
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService.Save('{vehicle.GUID}') failed: {ex}");
        }
    }

    internal static void RefreshIconSource(Vehicle vehicle)
    {
        if (string.IsNullOrWhiteSpace(vehicle.IconName))
        {
            vehicle.IconSource = null;
            return;
        }
        // Only the file name of IconName is used, so a stored path is reduced to a name inside the
        // Icons folder.
        string name = Path.GetFileName(vehicle.IconName);
        // The source is kept if it already ends in "/name", e.g. a URI from another data folder
        // that ends in "/Motorcycle.png" stays as it is.
        if (!string.IsNullOrWhiteSpace(vehicle.IconSource)
            && vehicle.IconSource.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase))
            return;
        try
        {
            string full = Path.Combine(GarageIconsFolder, name);
            vehicle.IconSource = new Uri(full).ToString();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService.RefreshIconSource('{vehicle.IconName}') failed: {ex}");
        }
    }

    /// Die Sammlung in der Reihenfolge der Auswahl-Liste schreiben.
    public void SaveAll()
    {
        // The list position becomes the SortingId (0, 1, 2, …) before writing, so the next Load
        // restores exactly this order.
        for (int i = 0; i < Vehicles.Count; i++) Vehicles[i].SortingId = i;
        foreach (var vehicle in Vehicles) Save(vehicle);
        VehiclesChanged?.Invoke();
    }

    /// Neues Fahrzeug mit Standardwerten anlegen und ans Ende reihen.
    public Vehicle AddNew(string? displayName = null)
    {
        var vehicle = new Vehicle
        {
            DisplayName = displayName,
            VehicleType = VehicleTypeEnum.Motorbike,
            FuelType = FuelTypeEnum.Gasoline,
            SortingId = Vehicles.Count
        };
        Vehicles.Add(vehicle);
        Save(vehicle);
        VehiclesChanged?.Invoke();
        return vehicle;
    }

    /// Ein fertig gebautes Fahrzeug in die Garage übernehmen (z. B. aus dem Fahrzeug-Assistenten);
    /// es wird ans Ende gereiht.
    public Vehicle Add(Vehicle vehicle)
    {
        if (vehicle is null) throw new ArgumentNullException(nameof(vehicle));
        vehicle.SortingId = Vehicles.Count;
        Vehicles.Add(vehicle);
        Save(vehicle);
        VehiclesChanged?.Invoke();
        return vehicle;
    }

    /// Eine Kopie von <paramref name="source"/> (optional umbenannt) in die Garage aufnehmen.
    public Vehicle Copy(Vehicle source, string? newName = null)
    {
        // The clone is expected to carry its own GUID and file name, or it would overwrite the
        // source's file when saved.
        var clone = source.Clone();
        if (!string.IsNullOrWhiteSpace(newName)) clone.DisplayName = newName;
        clone.SortingId = Vehicles.Count;
        Vehicles.Add(clone);
        Save(clone);
        VehiclesChanged?.Invoke();
        return clone;
    }

    /// Ein Fahrzeug aus der Garage entfernen und seine Datei löschen.
    /// War es ausgewählt, wird das erste verbleibende Fahrzeug ausgewählt.
    public void Delete(Vehicle vehicle)
    {
        if (vehicle is null) return;
        try
        {
            string path = Path.Combine(GarageFolder, vehicle.FileName);
            // A missing or locked file is logged only. The vehicle is still removed from the list.
            if (File.Exists(path)) File.Delete(path);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"GarageService.Delete('{vehicle.GUID}') failed: {ex}");
        }

        // The GUID check also catches a selection that is a different instance of the same
        // vehicle, e.g. after a reload.
        bool wasSelected = ReferenceEquals(_selectedVehicle, vehicle)
                           || string.Equals(_selectedVehicle?.GUID, vehicle.GUID,
                               StringComparison.OrdinalIgnoreCase);
        Vehicles.Remove(vehicle);
        if (wasSelected)
        {
            // The cache is cleared first so the setter's reference check cannot skip the change.
            _selectedVehicle = null;
            SelectedVehicle = Vehicles.FirstOrDefault();
            SelectedVehicleChanged?.Invoke(_selectedVehicle);
        }
        VehiclesChanged?.Invoke();
    }

    /// <summary>Zyklisch wechseln: <c>true</c> = zum nächsten, <c>false</c> = zum vorherigen Fahrzeug.</summary>
    public void JumpToVehicle(bool forward)
    {
        if (Vehicles.Count == 0) return;
        // -1 marks a selection that is not in the list, which restarts at the first vehicle.
        int idx = SelectedVehicle is null ? -1 : Vehicles.IndexOf(SelectedVehicle);
        if (idx < 0) { SelectedVehicle = Vehicles[0]; return; }
        // Wraps around, e.g. with 3 vehicles: forward from index 2 gives 0, backward from 0 gives
        // (0-1+3)%3 = 2.
        int next = forward ? (idx + 1) % Vehicles.Count
                           : (idx - 1 + Vehicles.Count) % Vehicles.Count;
        SelectedVehicle = Vehicles[next];
    }

    /// Der absolute Pfad der Icon-Datei eines Fahrzeugs: zuerst im Icons-Ordner
    /// der Garage, sonst über <see cref="PoiIcons"/>.
    public static string? ResolveIconPath(Vehicle? vehicle)
    {
        if (string.IsNullOrWhiteSpace(vehicle?.IconName)) return null;
        string name = Path.GetFileName(vehicle.IconName);
        string garage = Path.Combine(GarageIconsFolder, name);
        // A garage icon of the same name takes precedence over the shared POI icon.
        if (File.Exists(garage)) return garage;
        return PoiIcons.ResolveIconPath(name);
    }

    /// Pfad zu einem Icon-Dateinamen auflösen: zuerst im Icons-Ordner der Garage,
    /// sonst über <see cref="PoiIcons"/>.
    public static string? ResolveIconPathByName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        string file = Path.GetFileName(name);

        string garage = Path.Combine(GarageIconsFolder, file);
        if (File.Exists(garage)) return garage;
        return PoiIcons.ResolveIconPath(file);
    }

    /// Pfad eines Fahrzeugbilds auflösen: absolute Pfade unverändert, relative
    /// im Garage-Ordner, falls die Datei dort existiert.
    public static string? ResolvePicturePath(string? picture)
    {
        if (string.IsNullOrWhiteSpace(picture)) return null;

        if (Path.IsPathRooted(picture)) return picture;

        string full = Path.Combine(GarageFolder, picture);
        // If there is no file in the garage, the relative path is returned unchanged rather than
        // null.
        return File.Exists(full) ? full : picture;
    }

    /// Werksdefaults wiederherstellen: die Dateien der Garage wegsichern und
    /// neu laden (<see cref="Load()"/> ergänzt die Vorlagen). Liefert den Sicherungsort.
    public string RestoreFactoryDefaults()
    {
        // The files are moved away first, so Load finds an empty folder and the seeder writes
        // fresh templates.
        string sicherungsOrt = WerkseinstellungenSicherung.VerschiebeDateien(GarageFolder, null);

        Vehicles.Clear();
        Load();
        VehiclesChanged?.Invoke();
        return sicherungsOrt;
    }

    /// Standardfahrzeug für eine Garage ohne lesbares Fahrzeug.
    public static Vehicle CreateDefaultVehicle()
    {
        return new Vehicle
        {
            DisplayName = Loc.Instance["Veh_DefaultVehicleName"],
            VehicleType = VehicleTypeEnum.Motorbike,
            FuelType = FuelTypeEnum.Gasoline,
            Range = 300,
            DistanceUnit = "km",
            FuelUnit = "Lit",
            TankCapacity = 20,
            FuelConsumption = 5.5,
            IconName = "Motorcycle.png",
            SortingId = 0
        };
    }

}
