/*
 * Lets the user pick a connected device and a folder on it: MTP devices go through MediaDevices on
 * Windows, other devices through the file system. Loading runs detection off the UI thread and
 * fills the device combo box; the resulting selection change builds a folder tree two levels deep
 * and preselects the device's stored GPX folder. A left click on a folder checks that the device
 * is still attached, searches for POI, screenshot and memory-card GPX folders, saves them in the
 * known-devices store and enables OK. A three-second timer reruns detection when the set of
 * attached devices changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MediaDevices;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class UsbSelectDeviceWindow : Window
{
    /// <summary>
    /// Resolved from App.Services in the constructor and may be null; DetectDevicesAsync then works
    /// with an empty device list.
    /// </summary>
    private readonly IDeviceDetectionService _detection;
    /// <summary>
    /// May be null as well; every use goes through a null check or a null-conditional, so saving
    /// and lookups are then skipped.
    /// </summary>
    private readonly KnownDevicesStore _knownDevices;

    /// <summary>
    /// Kept in the same order as the combo box items, because CurrentDevice maps the combo index
    /// straight into this list.
    /// </summary>
    private List<DetectedDevice> _devices = new();
    /// <summary>
    /// Set only after a folder click has been fully processed, and it is what enables the OK
    /// button.
    /// </summary>
    private bool _schliessenErlaubt = false;
    /// <summary>
    /// Differs from the tree's selection: it is set only once a click has been confirmed against
    /// the attached device, and it is the folder OK, Browse, Create and Delete act on.
    /// </summary>
    private UsbFolderNode? _angeklickterOrdner;
    /// <summary>
    /// Blocks re-entrant click handling and also makes the device watcher skip its tick while a
    /// click is processed.
    /// </summary>
    private bool _ordnerklickLaeuft;
    private bool _erkennungLaeuft;
    /// <summary>
    /// Static, so a window opened later can reselect the device last chosen in an earlier one; it
    /// holds the device's RootPath.
    /// </summary>
    private static string? _zuletztGewaehlteGeraeteId;
    private DispatcherTimer? _geraetewache;
    /// <summary>
    /// Snapshot taken at the last detection; the watcher compares a fresh fingerprint against it.
    /// </summary>
    private string? _geraeteFingerabdruck;

    /// <summary>
    /// Window width in pixels below which the subtitle is hidden.
    /// </summary>
    private const double UntertitelMindestbreite = 580d;
    /// <summary>
    /// Key that ties the Open, Report, Increment and Close calls of one folder search to the same
    /// progress entry.
    /// </summary>
    private const string OrdnerSucheFortschritt = "UsbSelectDeviceWindow.OrdnerSuche";

    /// <summary>
    /// Together with SelectedFolder, set only immediately before Close(true); a caller reads both
    /// after the dialog returns true.
    /// </summary>
    public DetectedDevice? SelectedDevice { get; private set; }
    public string? SelectedFolder { get; private set; }

    public UsbSelectDeviceWindow()
    {
        InitializeComponent();
        _detection = App.Services?.GetService<IDeviceDetectionService>()!;
        _knownDevices = App.Services?.GetService<KnownDevicesStore>()!;
    }

    private void UpdateSubtitleVisibility()
    {
        SubtitleText.IsVisible = Bounds.Width >= UntertitelMindestbreite;
    }

    /// <summary>
    /// Returns null when nothing is selected or when the combo index does not fall inside _devices,
    /// which also covers the brief -1 reset during detection.
    /// </summary>
    private DetectedDevice? CurrentDevice
    {
        get
        {
            if (DevicesCombo.SelectedIndex < 0 || DevicesCombo.SelectedIndex >= _devices.Count)
                return null;
            return _devices[DevicesCombo.SelectedIndex];
        }
    }

    private UsbFolderNode? SelectedNode => FoldersTree.SelectedItem as UsbFolderNode;

    /// <summary>
    /// With geraetewechsel true, any earlier choice is ignored and the last device in the list is
    /// selected. Because the flag is set before the first await on the UI thread, a second call
    /// made meanwhile, such as a Refresh click, returns without doing anything.
    /// </summary>
    private async Task DetectDevicesAsync(bool geraetewechsel = false)
    {
        // Nur eine Erkennung gleichzeitig; Zugriffe auf dasselbe Windows-Portable-
        // Device-Objekt dürfen sich nicht überlappen.
        if (_erkennungLaeuft) return;
        _erkennungLaeuft = true;

        try
        {
            var vorher = _zuletztGewaehlteGeraeteId;

            List<DetectedDevice> list = _detection == null
                ? new()
                : await Task.Run(() => _detection.DetectConnectedDevices().ToList());
            // _devices must be replaced before ItemsSource changes, so that the selection change
            // raised below already sees the new list.
            _devices = list;

            // Fingerabdruck des aktuellen Geräte-Stands, damit der Geräte-Wächter
            // einen Abzug oder Anschluss bemerkt.
            _geraeteFingerabdruck = await Task.Run(GeraeteFingerabdruck);

            // Resetting to -1 first makes the later assignment a real change, so SelectionChanged
            // fires and the tree is rebuilt even if the same index is chosen again.
            DevicesCombo.SelectedIndex = -1;
            DevicesCombo.ItemsSource = _devices.Select(d => d.Label).ToList();

            if (_devices.Count > 0)
            {
                // Das zuletzt gewählte Gerät wieder auswählen; nach einem Gerätewechsel
                // oder ohne frühere Auswahl das zuletzt angeschlossene Gerät.
                var index = geraetewechsel || vorher == null
                    ? -1
                    : _devices.FindIndex(d => string.Equals(d.RootPath, vorher, StringComparison.OrdinalIgnoreCase));
                // Example: devices A, B, C with B chosen earlier give index 1; if B has gone, or
                // after a device change, index 2 selects C.
                if (index < 0) index = _devices.Count - 1;
                DevicesCombo.SelectedIndex = index;
            }
            else
            {
                // No device: clear the tree, and UpdateInfoBox hides the info rows because
                // CurrentDevice is null.
                FoldersTree.ItemsSource = null;
                UpdateInfoBox();
            }
        }
        finally
        {
            _erkennungLaeuft = false;
            // Auch bei reiner Erkennung (kein Gerät dabei) erst danach starten.
            GeraetewacheStarten();
        }
    }

    /// <summary>
    /// Runs whenever the combo index changes, including the programmatic changes in
    /// DetectDevicesAsync, so it is the single path that rebuilds the tree.
    /// </summary>
    private async void OnDeviceSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Zuerst das aktuelle Gerät als "zuletzt gewählt" merken.
        var device = CurrentDevice;
        if (device != null) _zuletztGewaehlteGeraeteId = device.RootPath;

        await BaumAufbauenAsync();
    }

    // ------------------- Geräte-Wächter -------------------

    private void GeraetewacheStarten()
    {
        if (_geraetewache != null) return;
        // DispatcherTimer ticks on the UI thread, so the flags read in GeraetewechselPruefenAsync
        // need no locking; the null check keeps repeated detections from adding more timers.
        _geraetewache = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        _geraetewache.Tick += async (_, _) => await GeraetewechselPruefenAsync();
        _geraetewache.Start();
    }

    private async Task GeraetewechselPruefenAsync()
    {
        // Nicht während einer laufenden Erkennung oder solange ein Klick auf den
        // Ordnerbaum verarbeitet wird.
        if (_erkennungLaeuft || _ordnerklickLaeuft || !IsVisible) return;

        var aktuell = await Task.Run(GeraeteFingerabdruck);
        // A null snapshot means no detection has finished yet, so there is nothing to compare
        // against; an equal fingerprint means no device came or went.
        if (_geraeteFingerabdruck == null || aktuell == _geraeteFingerabdruck) return;

        _geraeteFingerabdruck = aktuell;
        // DetectDevicesAsync setzt gegen Ende selbst einen neuen Fingerabdruck.
        await DetectDevicesAsync(geraetewechsel: true);
    }

    /// <summary>Merkt nichts außer "was ist da und was nicht".</summary>
    private static string GeraeteFingerabdruck()
    {
        // Collects MTP device IDs on Windows and the mass-storage root paths. Each source is
        // wrapped on its own, so a failure in one still leaves the other's entries.
        var teile = new List<string>();
        try
        {
            if (OperatingSystem.IsWindows())
                teile.AddRange(MediaDevice.GetDevices().Select(d => d.DeviceId));
        }
        catch
        {
        }

        try
        {
            teile.AddRange(MassStorageDeviceProvider.DefaultRootPaths());
        }
        catch
        {
        }

        // Sorting makes the string independent of enumeration order; with no devices at all the
        // result is the empty string, which still compares normally.
        teile.Sort(StringComparer.Ordinal);
        return string.Join("|", teile);
    }

    private async Task BaumAufbauenAsync()
    {
        var device = CurrentDevice;

        if (device == null)
        {
            FoldersTree.ItemsSource = null;
            UpdateInfoBox();
            return;
        }

        // Beim Wechsel des aktiven Geräts soll die Auswahl zurückgesetzt werden.
        _angeklickterOrdner = null;

        var wurzelName = device.Label;

        // MTP folders are addressed from the device root "\", while other devices start at their
        // RootPath, such as a drive root.
        var wurzelPfad = device.Kind == "Mtp" ? "\\" : device.RootPath;

        // The loader lambda captures this device, so every later expansion of the tree lists
        // folders from the same device.
        var wurzel = new UsbFolderNode(wurzelName, wurzelPfad, true, null,
            pfad => GetDirectories(device, pfad));

        FoldersTree.ItemsSource = new List<UsbFolderNode> { wurzel };
        UpdateInfoBox();

        // Read before the children load, so the comparisons below use the folder stored for this
        // device's label.
        var vorherigerOrdner = KnownFolderFor(device);
        wurzel.IsExpanded = true;
        await wurzel.KinderLadenAsync();

        // Die ersten beiden Ebenen laden und den bisherigen Ordner darin vorauswählen.
        foreach (var zweiter in wurzel.Children.ToList())
        {
            if (PfadeGleich(zweiter.FullPath, vorherigerOrdner))
                Vorauswaehlen(zweiter);

            zweiter.IsExpanded = true;
            await zweiter.KinderLadenAsync();

            foreach (var dritter in zweiter.Children.ToList())
            {
                if (PfadeGleich(dritter.FullPath, vorherigerOrdner))
                    Vorauswaehlen(dritter);
            }
        }

        UpdateInfoBox();
    }

    private void Vorauswaehlen(UsbFolderNode knoten)
    {
        knoten.IsExpanded = true;
        FoldersTree.SelectedItem = knoten;
    }

    /// <summary>
    /// Example: "E:\GPX\" and "e:/gpx" differ, but "E:\GPX\" and "e:\gpx" match. An empty or null
    /// side is always unequal, so a device without a stored folder preselects nothing.
    /// </summary>
    private static bool PfadeGleich(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
        return string.Equals(a.TrimEnd('\\', '/'), b.TrimEnd('\\', '/'),
            StringComparison.OrdinalIgnoreCase);
    }

    // Liefert die Unterordner eines Pfads als (Name, Pfad), bei MTP über
    // MediaDevices, sonst über das Dateisystem.
    private static IReadOnlyList<(string, string)> GetDirectories(DetectedDevice device, string path)
    {
        // Any exception gives an empty list, so a folder that cannot be read simply shows no
        // subfolders.
        try
        {
            if (device.Kind == "Mtp")
            {
                // Stays empty when WithMediaDevice does not run the action, for example off
                // Windows or when the device ID is not found.
                var liste = Array.Empty<(string, string)>() as IReadOnlyList<(string, string)>;
                // Each MTP listing opens and closes its own connection here, unlike the folder
                // search, which keeps one connection for its whole run.
                WithMediaDevice(device.RootPath, md => liste = MtpDirectories(md, path));
                return liste;
            }

            // An empty path falls back to the device root.
            var ziel = string.IsNullOrEmpty(path) ? device.RootPath : path;
            return FileSystemDirectories(ziel);
        }
        catch
        {
            return Array.Empty<(string, string)>();
        }
    }

    private static IReadOnlyList<(string, string)> MtpDirectories(MediaDevice md, string path)
    {
        // A null directory info yields an empty list rather than an error.
        var info = md.GetDirectoryInfo(string.IsNullOrEmpty(path) ? @"\" : path);
        if (info == null) return Array.Empty<(string, string)>();

        return info.EnumerateDirectories()
            .Where(IstSichtbar)
            .Select(d => (d.Name, d.FullName))
            .ToList();
    }

    private static IReadOnlyList<(string, string)> FileSystemDirectories(string path)
    {
        return new DirectoryInfo(path).EnumerateDirectories()
            .Where(IstSichtbar)
            .Select(d => (d.Name, d.FullName))
            .ToList();
    }

    // Versteckte und Systemordner bleiben außen vor.
    private static bool IstSichtbar(MediaDirectoryInfo verzeichnis)
    {
        // Both overloads apply the same filter, so MTP and file-system trees hide hidden and
        // system folders alike.
        return !verzeichnis.Attributes.HasFlag(MediaFileAttributes.Hidden)
            && !verzeichnis.Attributes.HasFlag(MediaFileAttributes.System);
    }

    private static bool IstSichtbar(DirectoryInfo verzeichnis)
    {
        return !verzeichnis.Attributes.HasFlag(FileAttributes.System)
            && !verzeichnis.Attributes.HasFlag(FileAttributes.Hidden);
    }

    /// <summary>
    /// Finds the device whose DeviceId equals the given ID, connects, runs the action and always
    /// disconnects. On systems other than Windows it returns at once without running the action. By
    /// default errors are only traced; with fehlerWeiterreichen they go on to the caller, and a
    /// missing device then raises an IOException with a localized message.
    /// </summary>
    private static void WithMediaDevice(string deviceId, Action<MediaDevice> action, bool fehlerWeiterreichen = false)
    {
        if (!OperatingSystem.IsWindows()) return;

        MediaDevice? md = null;
        try
        {
            md = MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == deviceId);
            if (md == null)
            {
                if (fehlerWeiterreichen) throw new IOException(Loc.Instance["Dev_ConnectFailed"]);
                return;
            }

            md.Connect();
            action(md);
        }
        catch (Exception exceptionObject)
        {
            Trace.WriteLine("UsbSelectDevice IO failed: " + exceptionObject.Message);
            if (fehlerWeiterreichen) throw;
        }
        finally
        {
            // Disconnect errors are swallowed so that they cannot replace the action's own result
            // or exception.
            try
            {
                md?.Disconnect();
            }
            catch
            {
            }
        }
    }

    /// <summary>Prüft, ob das Gerät noch angeschlossen ist.</summary>
    private static bool IstNochAngeschlossen(DetectedDevice device)
    {
        try
        {
            // For MTP the RootPath holds the device ID, so the device counts as attached while
            // that ID is still enumerated; otherwise the root directory must still exist.
            if (device.Kind == "Mtp")
                return OperatingSystem.IsWindows()
                       && MediaDevice.GetDevices().Any(d => d.DeviceId == device.RootPath);
            return Directory.Exists(device.RootPath);
        }
        catch
        {
            return false;
        }
    }

    // Ordnernamen ohne Rücksicht auf Groß-/Kleinschreibung vergleichen.
    private static bool NameGleich(string? a, string? b) =>
        string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Sucht POI-, Screenshot- und Speicherkarten-GPX-Ordner des Geräts – zuerst
    /// neben dem angeklickten Ordner, dann ab dem Geräte-Stamm.
    /// </summary>
    private static (string? poi, string? screenshot, string? memoryCard) WeitereOrdnerErmitteln(
        DetectedDevice device, UsbFolderNode node)
    {
        // The overload taking a device opens a single MTP connection for all listings of the
        // search, which runs on a worker thread started by the click handler.
        var wurzel = device.Kind == "Mtp" ? @"\" : device.RootPath;
        // The parent of the clicked folder: folders named POI or Screenshot are looked for among
        // its siblings first. Example: after clicking E:\Garmin\GPX, E:\Garmin is listed first.
        var elternPfad = node.Parent?.FullPath;
        var ergebnis = (poi: (string?)null, screenshot: (string?)null, memoryCard: (string?)null);

        // If the MTP connection fails, WithMediaDevice swallows the error and all three results
        // stay null.
        if (device.Kind == "Mtp")
        {
            WithMediaDevice(device.RootPath, md =>
            {
                ergebnis = WeitereOrdnerErmitteln(
                    pfad => MtpDirectories(md, pfad), wurzel, elternPfad);
            });
        }
        else
        {
            ergebnis = WeitereOrdnerErmitteln(FileSystemDirectories, wurzel, elternPfad);
        }

        return ergebnis;
    }

    private static (string? poi, string? screenshot, string? memoryCard) WeitereOrdnerErmitteln(
        Func<string, IReadOnlyList<(string Name, string FullName)>> lister,
        string wurzel, string? elternPfad)
    {
        // The tuple elements are evaluated left to right, so the POI search runs first, then the
        // screenshot search, then the fixed memory-card path.
        return (Suchen("poi"), Suchen("screenshot"), SpeicherkartenGpxOrdner(lister, wurzel));

        string? Suchen(string name)
        {
            // Each of the two searches opens and closes its own progress entry under the same key;
            // the finally block closes it even if the search throws.
            ProgressInfoManager.Current.Open(Loc.Instance["Progress_ReadingDirectories"],
                0, 10, 1, OrdnerSucheFortschritt);
            try
            {
                if (elternPfad != null)
                {
                    var direkt = Sicher(lister, elternPfad).FirstOrDefault(d => NameGleich(d.Name, name));
                    // FirstOrDefault on a list of tuples yields a default tuple when nothing
                    // matches, so a null FullName is the test for "not found".
                    if (direkt.FullName != null) return direkt.FullName;
                }

                // Nicht im Elternordner gefunden: ab dem Geräte-Stamm bis zu drei
                // Ebenen tief suchen.
                return ProgressInfoManager.Current.IsCancellationRequested
                    ? null
                    : OrdnerSuchen(lister, wurzel, name, 3);
            }
            finally
            {
                ProgressInfoManager.Current.Close(OrdnerSucheFortschritt);
            }
        }
    }

    /// <summary>
    /// Depth-limited search that checks every entry of one level for the name before descending.
    /// With tiefe 3, starting at the root, it reaches folders up to three levels below the root;
    /// tiefe 0 stops. The first match found in this order wins.
    /// </summary>
    private static string? OrdnerSuchen(Func<string, IReadOnlyList<(string Name, string FullName)>> lister,
        string pfad, string name, int tiefe)
    {
        if (tiefe <= 0) return null;

        var kinder = Sicher(lister, pfad);

        var treffer = kinder.FirstOrDefault(d => NameGleich(d.Name, name));
        if (treffer.FullName != null) return treffer.FullName;

        var ebene = kinder.ToList();
        // Math.Max keeps the progress maximum at least 1 when a folder has no children.
        ProgressInfoManager.Current.Report(Loc.Instance["Progress_FindDirectory"], 0, Math.Max(ebene.Count, 1),
            OrdnerSucheFortschritt);
        foreach (var kind in ebene)
        {
            var ergebnis = OrdnerSuchen(lister, kind.FullName, name, tiefe - 1);
            if (ergebnis != null) return ergebnis;

            ProgressInfoManager.Current.Increment(OrdnerSucheFortschritt);
            // Cancellation is checked after each child, so a cancelled search ends with null and
            // no partial result.
            if (ProgressInfoManager.Current.IsCancellationRequested) return null;
        }

        return null;
    }

    /// <summary>
    /// Wraps a listing so that a folder that cannot be read counts as having no subfolders, and the
    /// search continues with its siblings.
    /// </summary>
    private static IReadOnlyList<(string Name, string FullName)> Sicher(
        Func<string, IReadOnlyList<(string Name, string FullName)>> lister, string pfad)
    {
        try
        {
            return lister(pfad);
        }
        catch
        {
            return Array.Empty<(string, string)>();
        }
    }

    /// <summary>
    /// Sucht den Ordner <c>Memory Card\Garmin\GPX</c> ab dem Geräte-Stamm, Ebene
    /// für Ebene.
    /// </summary>
    private static string? SpeicherkartenGpxOrdner(
        Func<string, IReadOnlyList<(string Name, string FullName)>> lister, string wurzel)
    {
        // Follows one fixed path from the root, matching names regardless of case; if any of the
        // three steps is missing, the result is null.
        var memoryCard = Sicher(lister, wurzel)
            .FirstOrDefault(d => NameGleich(d.Name, "Memory Card"));
        if (memoryCard.FullName == null) return null;

        var garmin = Sicher(lister, memoryCard.FullName)
            .FirstOrDefault(d => NameGleich(d.Name, "Garmin"));
        if (garmin.FullName == null) return null;

        return Sicher(lister, garmin.FullName)
            .FirstOrDefault(d => NameGleich(d.Name, "GPX")).FullName;
    }

    private void BekanntesGeraetEintragen(DetectedDevice device, string gpxOrdner,
        (string? poi, string? screenshot, string? memoryCard) ordner)
    {
        if (_knownDevices == null) return;

        // Devices are matched by label, ignoring case. This is the same key KnownFolderFor uses,
        // so a saved entry is found again on the next visit.
        var bestehend = _knownDevices.Devices.FirstOrDefault(k =>
            string.Equals(k.Name, device.Label, StringComparison.OrdinalIgnoreCase));

        // RootPath and GpxFolder are always overwritten with the current values; the other fields
        // keep their stored values wherever the device or the search returns null. Example: a
        // stored PoiFolder E:\Garmin\POI survives a search that finds no POI folder.
        _knownDevices.AddOrUpdate(new KnownDevice
        {
            Name = device.Label,
            // Erkannte Marke/Modell/Seriennummer nur überschreiben, wenn das Gerät sie
            // auch kennt – sonst das gespeicherte Vorbild behalten.
            Manufacturer = device.Manufacturer ?? bestehend?.Manufacturer,
            Model = device.Model ?? bestehend?.Model,
            SerialNumber = device.SerialNumber ?? bestehend?.SerialNumber,
            RootPath = device.RootPath,
            GpxFolder = gpxOrdner,
            // Gefundenen Ordner merken, sonst den bisherigen behalten.
            PoiFolder = ordner.poi ?? bestehend?.PoiFolder,
            ScreenshotFolder = ordner.screenshot ?? bestehend?.ScreenshotFolder,
            MemoryCardFolder = ordner.memoryCard ?? bestehend?.MemoryCardFolder
        });
    }

    private void UpdateInfoBox()
    {
        var device = CurrentDevice;

        // Shows the clicked folder if there is one, otherwise the stored GPX folder, otherwise
        // nothing.
        var anzuzeigenderOrdner = _angeklickterOrdner?.FullPath ?? (device != null ? KnownFolderFor(device) : null);
        var hatBekanntenOrdner = device != null && KnownFolderFor(device) != null;

        // The hint appears only when devices exist but none is selected.
        HintPanel.IsVisible = device == null && _devices.Count > 0;
        InfoRow1.IsVisible = device != null;
        InfoRow2.IsVisible = device != null;

        if (device != null)
        {
            InfoDeviceName.Text = device.Label?.Trim();
            InfoManufacturer.Text = device.Manufacturer?.Trim();
            InfoModel.Text = device.Model?.Trim();
            InfoGpxLabel.Text = hatBekanntenOrdner
                ? "GPX-Import directory: "
                : Loc.Instance["Dev_GpxImportDir"];
            InfoGpxFolder.Text = anzuzeigenderOrdner;
        }

        // "Gespeicherte Daten anzeigen" und "... verwenden" bleiben aus, bis für das
        // Gerät ein bekannter Ordner vorhanden ist.
        BrowseKnownButton.IsVisible = hatBekanntenOrdner;
        SelectKnownButton.IsVisible = hatBekanntenOrdner;

        var ordner = _angeklickterOrdner;
        BrowseButton.IsEnabled = ordner != null;
        CreateDirectoryButton.IsEnabled = ordner != null;
        // The root node cannot be deleted, so Delete stays disabled for it.
        DeleteDirectoryButton.IsEnabled = ordner != null && !ordner.IsRoot;
        // A null store makes the comparison false, which disables the button.
        ManageKnownButton.IsEnabled = _knownDevices?.Devices.Count > 0;
        // OK stays disabled until a folder click has completed, even if a stored folder exists for
        // the device.
        OkButton.IsEnabled = _schliessenErlaubt;
    }

    /// <summary>
    /// Returns null when the store is missing or holds no entry with this label.
    /// </summary>
    private string? KnownFolderFor(DetectedDevice device)
    {
        return _knownDevices?.Devices.FirstOrDefault(k =>
            string.Equals(k.Name, device.Label, StringComparison.OrdinalIgnoreCase))?.GpxFolder;
    }

    private async void OnFolderPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Only left clicks count; the node used is whatever the tree has selected when the button
        // is released.
        if (e.InitialPressMouseButton != MouseButton.Left) return;

        if (_ordnerklickLaeuft) return;

        var device = CurrentDevice;
        var node = SelectedNode;
        if (device == null || node == null || string.IsNullOrEmpty(node.FullPath))
        {
            UpdateInfoBox();
            return;
        }

        _ordnerklickLaeuft = true;
        try
        {
            // Beim Anklicken prüfen, ob das Gerät noch angeschlossen ist; sonst
            // nichts übernehmen.
            if (!await Task.Run(() => IstNochAngeschlossen(device))) return;

            // The clicked folder is recorded only after the device proved to be attached; a
            // detached device leaves the earlier choice and OK state unchanged.
            _angeklickterOrdner = node;

            // The folder search runs on a worker thread; while it runs, _ordnerklickLaeuft keeps
            // both new clicks and the device watcher out.
            var zusatzOrdner = await Task.Run(() => WeitereOrdnerErmitteln(device, node));
            BekanntesGeraetEintragen(device, node.FullPath, zusatzOrdner);
            _schliessenErlaubt = true;
        }
        finally
        {
            _ordnerklickLaeuft = false;
            // Runs on every exit, including the early return for a detached device, so the buttons
            // always reflect the current state.
            UpdateInfoBox();
        }
    }

    private async void OnBrowseDirectoryClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        if (device == null) return;

        // Falls back to the GpxFolder reported by the detected device itself, not the one stored
        // in the known-devices store.
        var ordner = _angeklickterOrdner?.FullPath ?? device.GpxFolder;
        if (string.IsNullOrEmpty(ordner)) return;

        var fenster = new UsbFileExplorerWindow(device, ordner, false);
        await fenster.ShowDialog(this);
    }

    private async void OnCreateDirectoryClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        var node = _angeklickterOrdner;
        if (device == null || node == null) return;

        var name = await CreateSubDirectoryDialog.ShowAsync(this, node.FullPath);
        if (string.IsNullOrWhiteSpace(name)) return;

        // MTP paths are joined by hand with a backslash. Example: "\Internal Storage\" and "
        // Tracks " give "\Internal Storage\Tracks"; drive paths use Path.Combine.
        var neuerPfad = device.Kind == "Mtp"
            ? node.FullPath.TrimEnd('\\') + @"\" + name.Trim()
            : Path.Combine(node.FullPath, name.Trim());

        // Ordner anlegen; ein Fehler wird dem Benutzer gemeldet.
        var fehler = await Task.Run(() =>
        {
            try
            {
                if (device.Kind == "Mtp")
                    WithMediaDevice(device.RootPath, md => md.CreateDirectory(neuerPfad), fehlerWeiterreichen: true);
                else
                    Directory.CreateDirectory(neuerPfad);
                return null;
            }
            catch (Exception exceptionObject)
            {
                Trace.WriteLine("CreateDirectory failed: " + exceptionObject.Message, "Error");
                return exceptionObject.Message;
            }
        });

        if (fehler != null)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Dev_CreateDirFailed"] + "\n" + fehler,
                Loc.Instance["Common_Error"], MessageBoxIcon.Error);
            return;
        }

        // Eintrag ohne Neuladen des Elternordners einfügen und gleich vorauswählen.
        var neuerKnoten = node.KindEinfuegen(name.Trim(), neuerPfad);
        if (neuerKnoten != null)
        {
            node.IsExpanded = true;
            Vorauswaehlen(neuerKnoten);
        }
        else
        {
            // Sonst die Unterordner beim Aufklappen neu laden.
            node.ResetChildren();
            node.IsExpanded = true;
        }
    }

    private async void OnDeleteDirectoryClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        var node = _angeklickterOrdner;
        // The root and a missing click target are refused before any confirmation is asked for.
        if (device == null || node == null || node.IsRoot) return;

        var bestaetigt = await MessageBox.ConfirmAsync(this,
            string.Format(Loc.Instance["Dev_ConfirmDeleteDir"], node.Name), icon: MessageBoxIcon.Warning);
        if (!bestaetigt) return;

        var fehler = await Task.Run(() =>
        {
            try
            {
                if (device.Kind == "Mtp")
                    WithMediaDevice(device.RootPath, md => md.DeleteDirectory(node.FullPath, true),
                        fehlerWeiterreichen: true);
                else
                    Directory.Delete(node.FullPath, true);
                return null;
            }
            catch (Exception exceptionObject)
            {
                Trace.WriteLine("DeleteDirectory failed: " + exceptionObject.Message, "Error");
                return exceptionObject.Message;
            }
        });

        if (fehler != null)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Dev_DeleteDirFailed"] + "\n" + fehler,
                Loc.Instance["Common_Error"], MessageBoxIcon.Error);
            return;
        }

        // The node is removed from the tree only after the delete succeeded; on failure the tree
        // stays as it was.
        var elternKnoten = node.Parent;
        elternKnoten?.KindEntfernen(node);

        // Der gelöschte Ordner darf nicht mehr als Ziel gelten.
        _angeklickterOrdner = elternKnoten;

        if (elternKnoten != null)
        {
            elternKnoten.IsExpanded = true;
            Vorauswaehlen(elternKnoten);
        }
        UpdateInfoBox();
    }

    private async void OnManageKnownDevicesClick(object? sender, RoutedEventArgs e)
    {
        var fenster = new UsbKnownDevicesWindow();
        await fenster.ShowDialog(this);
        // The known-devices list may have changed in the dialog, so the stored folder and button
        // states are refreshed afterwards.
        UpdateInfoBox();
    }

    private async void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        await DetectDevicesAsync();
    }

    private async void OnBrowseKnownGpxFolderClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        var folder = device != null ? KnownFolderFor(device) : null;
        if (device == null || string.IsNullOrEmpty(folder)) return;

        var fenster = new UsbFileExplorerWindow(device, folder, false);
        await fenster.ShowDialog(this);
    }

    /// <summary>
    /// Accepts the stored GPX folder without a folder click and closes with true, so SelectedDevice
    /// and SelectedFolder are filled for the caller.
    /// </summary>
    private void OnSelectKnownDeviceClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        var folder = device != null ? KnownFolderFor(device) : null;
        if (device == null || string.IsNullOrEmpty(folder)) return;

        SelectedDevice = device;
        SelectedFolder = folder;
        Close(true);
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        var device = CurrentDevice;
        if (device == null)
        {
            Close(false);
            return;
        }

        // A clicked folder takes precedence over the stored one; if neither exists, the dialog
        // closes with false and leaves both result properties unset.
        var ordner = _angeklickterOrdner?.FullPath ?? KnownFolderFor(device);
        if (string.IsNullOrEmpty(ordner))
        {
            Close(false);
            return;
        }

        SelectedDevice = device;
        SelectedFolder = ordner;
        Close(true);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void OnWindowSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        UpdateSubtitleVisibility();
    }

    private async void OnWindowLoaded(object? sender, RoutedEventArgs e)
    {
        UpdateSubtitleVisibility();
        // The first detection selects a device and builds its tree, and its finally block then
        // starts the device watcher.
        await DetectDevicesAsync();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // Stops the timer so that no further ticks reach a closed window.
        _geraetewache?.Stop();
    }
}
