using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using DorsaTia.App.Maps;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps.Styles;
using OfflineMapStyle = DorsaTia.Core.Maps.Styles.OfflineMapStyle;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.GarminExport;

namespace DorsaTia.App.Services.Garmin;

/// <summary>
/// Die Garmin-Karten der Anwendung: kennt die angeschlossenen Garmin-GPS (Datenträger,
/// selbst gewählte Ordner, MTP über den macOS-Helfer), die geladenen Offline-Regionen als
/// Kartenkandidaten, die gespeicherten Einstellungen (Qualität, Java-Speicher, Hinweis) und
/// öffnet das Export-Fenster. Die Arbeit selbst leistet <see cref="GarminExportService"/>.
/// </summary>
public sealed class GarminExportManager
{
    private const string QualityKey = "GarminExportQuality";
    private const string JavaHeapKey = "GarminExportJavaHeapMb";
    private const string HintDisabledKey = "GarminExportHintDisabled";

    /// <summary>Java-Speicher für mkgmap/splitter, solange nichts anderes eingestellt ist.</summary>
    private const int DefaultJavaHeapMb = 3072;

    private static readonly object Gate = new();
    private static GarminExportManager? current;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };

    private readonly List<string> chosenFolders = new();
    private readonly HashSet<string> notifiedDevices = new(StringComparer.OrdinalIgnoreCase);
    private IReadOnlyList<GarminFileEntry> deviceFiles = Array.Empty<GarminFileEntry>();
    private GarminExportWindow? window;

    private GarminExportManager()
    {
        Service = new GarminExportService(RootFolder, Http);
    }

    /// <summary>Die Garmin-Karten der Anwendung (beim ersten Zugriff angelegt).</summary>
    public static GarminExportManager Current
    {
        get
        {
            lock (Gate)
                return current ??= new GarminExportManager();
        }
    }

    /// <summary>Bau, Übertragung und Entfernen der Kartendateien.</summary>
    public GarminExportService Service { get; }

    /// <summary>Die zuletzt erkannten Geräte.</summary>
    public IReadOnlyList<GarminDevice> Devices { get; private set; } = Array.Empty<GarminDevice>();

    /// <summary>Nach jedem Neuerkennen der Geräte.</summary>
    public event EventHandler? DevicesChanged;

    // ------------------------------------------------------------------ Einstellungen

    private static ISettingsService? Settings => App.Services?.GetService(typeof(ISettingsService)) as ISettingsService;

    /// <summary>Arbeitsordner der Garmin-Karten im Datenverzeichnis.</summary>
    public static string RootFolder => Path.Combine(TdPaths.DataFolder, "GarminExport");

    /// <summary>Ordner der Übertragungsprotokolle; wird bei Bedarf angelegt.</summary>
    public static string ProtocolFolder
    {
        get
        {
            string folder = Path.Combine(RootFolder, "protocols");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>Die gespeicherte Kartenqualität (die Lizenzgrenze setzt <see cref="GarminQualityPolicy"/> durch).</summary>
    public static GarminMapQuality Quality
    {
        get
        {
            int stored = Settings?.Get<int>(QualityKey, (int)GarminQualityPolicy.FreeQuality) ?? (int)GarminQualityPolicy.FreeQuality;
            return Enum.IsDefined(typeof(GarminMapQuality), stored) ? (GarminMapQuality)stored : GarminQualityPolicy.FreeQuality;
        }
        set
        {
            ISettingsService? settings = Settings;
            if (settings == null)
                return;
            settings.Set(QualityKey, (int)value);
            settings.Save();
        }
    }

    /// <summary>Java-Speicher in MB für den Kartenbau.</summary>
    public static int JavaHeapMb => Math.Max(512, Settings?.Get<int>(JavaHeapKey, DefaultJavaHeapMb) ?? DefaultJavaHeapMb);

    /// <summary>Pro-Ausgabe: höhere Kartenqualität erlaubt.</summary>
    public static bool IsPro => ProFeatures.IsProValid;

    /// <summary>Können MTP-Geräte angesprochen werden (macOS mit garmin-mtp-Helfer)?</summary>
    public static bool HasMtp => MacMtpHelper.IsAvailable;

    /// <summary>Läuft gerade ein Bau, eine Übertragung oder ein Entfernen?</summary>
    public static bool TransferRunning { get; set; }

    private static bool HintDisabled => Settings?.Get<bool>(HintDisabledKey, false) ?? false;

    /// <summary>Schaltet den USB-Hinweis auf Dauer ab.</summary>
    public static void DisableHint()
    {
        ISettingsService? settings = Settings;
        if (settings == null)
            return;
        settings.Set(HintDisabledKey, true);
        settings.Save();
    }

    /// <summary>Beim Programmende: ein offenes Export-Fenster schließen (es bricht seinen Vorgang ab).</summary>
    public static void Shutdown()
    {
        GarminExportManager? manager;
        lock (Gate)
            manager = current;
        if (manager?.window == null)
            return;
        try
        {
            manager.window.Close();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("GarminExportManager.Shutdown: " + ex.Message, "Warning");
        }
    }

    // ------------------------------------------------------------------ Kartenstil

    /// <summary>Der aktive Offline-Kartenstil; ersatzweise der erste.</summary>
    private static OfflineMapStyle? ActiveStyle()
    {
        List<OfflineMapStyle> styles = OfflineMapStyleService.LoadAll();
        string id = OfflineMapStyleService.ActiveStyleId;
        return styles.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.Ordinal)) ?? styles.FirstOrDefault();
    }

    /// <summary>Name des aktiven Offline-Kartenstils.</summary>
    public static string CurrentStyleName => ActiveStyle()?.Name ?? string.Empty;

    /// <summary>
    /// Der aktive Offline-Kartenstil als TYP-Stil: je Element die Tag- und Nachtfarbe,
    /// Deckkraft, Breite und Rand. Null, wenn kein Stil vorliegt.
    /// </summary>
    public static GarminTypStyle? CurrentTypStyle()
    {
        OfflineMapStyle? style = ActiveStyle();
        if (style == null)
            return null;
        var typ = new GarminTypStyle { Name = style.Name };
        foreach (OfflineStyleElement day in style.Day.Elements)
        {
            OfflineStyleElement night = style.Night.Find(day.Id) ?? day;
            typ.Elements.Add(new GarminStyleElement
            {
                Id = day.Id,
                Visible = day.Visible,
                DayColor = day.Color,
                NightColor = night.Color,
                DayOpacity = day.Opacity,
                NightOpacity = night.Opacity,
                WidthPercent = day.WidthPercent,
                BorderVisible = day.CasingVisible,
                DayBorderColor = day.CasingVisible ? day.CasingColor : null,
                NightBorderColor = night.CasingVisible ? night.CasingColor : null,
            });
        }
        return typ;
    }

    // ------------------------------------------------------------------ Geräte

    /// <summary>
    /// Ein selbst gewählter Ordner taugt als Ziel, wenn er weder die Wurzel des Dateisystems
    /// noch ein System- oder Benutzerstammordner noch der eigene Datenordner ist.
    /// </summary>
    public static bool IsSafeChosenFolder(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;
        string full;
        try
        {
            full = Normalize(Path.GetFullPath(path));
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        if (string.Equals(full, Normalize(Path.GetPathRoot(full) ?? string.Empty), StringComparison.OrdinalIgnoreCase))
            return false;

        foreach (Environment.SpecialFolder special in new[]
        {
            Environment.SpecialFolder.UserProfile, Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.System, Environment.SpecialFolder.ProgramFiles,
        })
        {
            string folder = Environment.GetFolderPath(special);
            if (!string.IsNullOrEmpty(folder) && string.Equals(full, Normalize(folder), StringComparison.OrdinalIgnoreCase))
                return false;
        }

        string data = Normalize(TdPaths.DataFolder);
        return !(string.Equals(full, data, StringComparison.OrdinalIgnoreCase)
                 || full.StartsWith(data + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
    }

    private static string Normalize(string path) => path.TrimEnd('\\', '/');

    private static bool HasGarminFolder(string root)
    {
        try
        {
            return Directory.Exists(root) && Directory.GetDirectories(root).Any(d =>
                string.Equals(Path.GetFileName(d), "Garmin", StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Nimmt einen Ordner mit Unterordner Garmin als Ziel auf (Datenträger, die nicht von selbst
    /// erkannt werden). False, wenn der Ordner keinen Garmin-Ordner hat oder nicht sicher ist.
    /// </summary>
    public bool AddChosenFolder(string path)
    {
        if (!HasGarminFolder(path) || !IsSafeChosenFolder(path))
            return false;
        lock (chosenFolders)
        {
            if (!chosenFolders.Any(f => string.Equals(Normalize(f), Normalize(path), StringComparison.OrdinalIgnoreCase)))
                chosenFolders.Add(path);
        }
        return true;
    }

    /// <summary>Erkennt die Geräte neu (abseits des UI-Threads) und meldet <see cref="DevicesChanged"/>.</summary>
    public async Task RefreshDevicesAsync()
    {
        IReadOnlyList<GarminDevice> devices = await Task.Run(DetectAll).ConfigureAwait(true);
        Devices = devices;
        DevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    private IReadOnlyList<GarminDevice> DetectAll()
    {
        var devices = new List<GarminDevice>();
        try
        {
            devices.AddRange(GarminDeviceDetector.Detect());
        }
        catch (Exception ex)
        {
            Trace.WriteLine("GarminExportManager: Datenträger nicht lesbar: " + ex.Message, "Warning");
        }

        List<string> folders;
        lock (chosenFolders)
            folders = chosenFolders.ToList();
        foreach (string folder in folders)
        {
            // Ein gewählter Ordner, der schon als Datenträger erkannt ist, erscheint nur einmal.
            bool known = devices.Any(d => d.Storages.OfType<FolderGarminStorage>().Any(s =>
                string.Equals(Normalize(s.RootPath), Normalize(folder), StringComparison.OrdinalIgnoreCase)));
            if (known || !HasGarminFolder(folder))
                continue;
            string garmin = Directory.GetDirectories(folder).First(d =>
                string.Equals(Path.GetFileName(d), "Garmin", StringComparison.OrdinalIgnoreCase));
            string xml = Path.Combine(garmin, "GarminDevice.xml");
            GarminDeviceInfo? info = File.Exists(xml) ? GarminDeviceInfo.TryParse(xml) : null;
            string name = string.IsNullOrEmpty(info?.Model) ? Path.GetFileName(Normalize(folder)) : info!.Model;
            var storage = new FolderGarminStorage(folder, folder, info == null, name);
            devices.Add(new GarminDevice(name, new IGarminStorage[] { storage }, info!, GarminConnectionKind.Folder));
        }

        if (HasMtp)
        {
            try
            {
                devices.AddRange(MacMtpGarminDetector.Detect());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GarminExportManager: MTP nicht lesbar: " + ex.Message, "Warning");
            }
        }
        return devices;
    }

    /// <summary>Die zuletzt gelesene Dateiliste des Zielgeräts (nach Übertragen oder Entfernen).</summary>
    public void UpdateDeviceFiles(IReadOnlyList<GarminFileEntry> files)
    {
        deviceFiles = files ?? Array.Empty<GarminFileEntry>();
    }

    /// <summary>Ist die Region laut der zuletzt gelesenen Dateiliste schon auf dem Gerät?</summary>
    internal bool IsOnLastDevice(string regionKey) => GarminDeviceHint.IsOnDevice(regionKey, deviceFiles);

    // ------------------------------------------------------------------ Regionen

    /// <summary>
    /// Die installierten Offline-Regionen, für die es eine Garmin-Quelle gibt, mit Namen,
    /// Grenzen (soweit bekannt) und Größe der Offline-Karte.
    /// </summary>
    public IReadOnlyList<GarminRegionCandidate> LoadedRegions()
    {
        if (App.Services?.GetService(typeof(DisplayMapCatalog)) is not DisplayMapCatalog catalog)
            return Array.Empty<GarminRegionCandidate>();

        IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds> bounds = OfflineBoundsAsset.Load();
        var result = new List<GarminRegionCandidate>();
        foreach (string id in catalog.InstalledRegionIds())
        {
            if (DisplayMapCatalog.IsPseudoRegion(id) || !GarminRegionCatalog.IsSupported(id))
                continue;
            string name = catalog.Catalog.FirstOrDefault(r => r.Id == id)?.Name ?? id;
            double[] box = bounds.TryGetValue(id, out OfflineCoverageBounds.RegionBounds b)
                ? new[] { b.MinLon, b.MinLat, b.MaxLon, b.MaxLat }
                : null!;
            result.Add(new GarminRegionCandidate(id, name, box, catalog.InstalledSizeBytes(id)));
        }
        return result;
    }

    // ------------------------------------------------------------------ USB-Ereignisse

    /// <summary>
    /// Wird eine Geräteabfrage gebraucht? Solange das Export-Fenster offen ist, oder solange der
    /// Hinweis an ist und es geladene Regionen gibt.
    /// </summary>
    public bool NeedsDeviceQuery => window != null || (!HintDisabled && LoadedRegions().Count > 0);

    /// <summary>
    /// Ein Gerät kam oder ging: Geräte neu erkennen. Bei einem neuen Gerät, dem geladene Regionen
    /// fehlen, erscheint der Hinweis (einmal je Gerät und Programmlauf, nicht bei offenem Fenster).
    /// </summary>
    public void OnUsbChanged(bool arrived)
    {
        _ = OnUsbChangedAsync(arrived);
    }

    private async Task OnUsbChangedAsync(bool arrived)
    {
        try
        {
            await RefreshDevicesAsync().ConfigureAwait(true);
            if (!arrived)
            {
                // Ein entferntes Gerät darf beim nächsten Anstecken wieder einen Hinweis zeigen.
                notifiedDevices.RemoveWhere(n => !Devices.Any(d => string.Equals(d.Model, n, StringComparison.OrdinalIgnoreCase)));
                return;
            }
            if (window != null || HintDisabled)
                return;

            IReadOnlyList<GarminRegionCandidate> regions = LoadedRegions();
            if (regions.Count == 0)
                return;

            foreach (GarminDevice device in Devices)
            {
                if (notifiedDevices.Contains(device.Model))
                    continue;
                IReadOnlyList<GarminFileEntry> files = await Task.Run(() => GarminDeviceHint.GarminFilesOf(device)).ConfigureAwait(true);
                List<GarminRegionCandidate> missing = regions.Where(r => !GarminDeviceHint.IsOnDevice(r.Key, files)).ToList();
                if (missing.Count == 0)
                    continue;
                notifiedDevices.Add(device.Model);
                string? preselect = missing.Count == 1 ? missing[0].Key : null;
                GarminNotification.Show(device.Model, missing.Select(r => r.DisplayName).ToList(), preselect);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("GarminExportManager.OnUsbChanged: " + ex.Message, "Warning");
        }
    }

    // ------------------------------------------------------------------ Fenster

    /// <summary>
    /// Öffnet das Export-Fenster (oder holt das offene nach vorn) und wählt die Region vor.
    /// </summary>
    public void ShowDialog(Window? owner, string? region)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => ShowDialog(owner, region));
            return;
        }

        if (window != null)
        {
            (window.DataContext as GarminExportViewModel)?.Preselect(region);
            window.Activate();
            return;
        }

        var vm = new GarminExportViewModel(this, region);
        var dialog = new GarminExportWindow { DataContext = vm };
        dialog.Closed += (_, _) =>
        {
            vm.Dispose();
            window = null;
        };
        window = dialog;
        if (owner != null)
            dialog.Show(owner);
        else
            dialog.Show();
    }
}
