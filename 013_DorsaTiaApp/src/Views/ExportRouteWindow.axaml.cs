/*
 * Runs the route export dialog. The options view model supplies the selected export profile and
 * device. Each export builds content through ExportRouteEngine.ExportAsync, wraps the bytes in an
 * ExportWriter and sends them to the destination named by the profile's ExportRouteTarget: a file
 * picker, a device upload through a temp file, instant-sharing folders, a temp file opened by the
 * shell or a configured application, or the cloud. A single export uses the first route in the
 * list, while export-all resolves the destination once and then loops over the routes with at
 * least two points under a cancellable progress display. Profile maintenance buttons change the
 * shared ExportProfileStore and then call Reload so the dialog lists the changed profiles.
 */
using System.Net.Http;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using MediaDevices;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Export;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Uebersetzung;
using DorsaTia.TdmFormat;
using static DorsaTia.Core.Helpers.FileHelper;

namespace DorsaTia.App.Views;

public partial class ExportRouteWindow : Window
{
    /// <summary>
    /// Source of the selected profile, the selected device and the filter state; its
    /// PropertyChanged is subscribed in the constructor and unsubscribed on Closed, so the handler
    /// stops running once the window is gone.
    /// </summary>
    private readonly ExportRouteOptionsViewModel _vm;
    /// <summary>
    /// Routes to export. Single export, preview and cloud upload without export-all read index 0
    /// through _route, so the list needs at least one entry.
    /// </summary>
    private readonly IReadOnlyList<RouteItemViewModel> _routes;
    /// <summary>
    /// True when the dialog was opened for export-all; it sends OnExportClick to ExportAlleAsync
    /// and makes OnUploadToCloudClick upload every route instead of only the first.
    /// </summary>
    private readonly bool _exportAll;
    private readonly ISettingsService _settings;
    /// <summary>
    /// Used only by RefreshDevicesIfNeededAsync to fill the device list.
    /// </summary>
    private readonly IDeviceDetectionService _detection;
    /// <summary>
    /// Performs the actual copy of a written temp file onto the selected device, in both single and
    /// batch export.
    /// </summary>
    private readonly IDeviceFileTransfer _transfer;

    /// <summary>Einstellungsschlüssel für den zuletzt gewählten Exportordner (andere Exportfunktionen).</summary>
    public const string LastExportFolderKey = "LastExportPath";

    /// <summary>Die (bei EXPORT ALLE) gewählten bzw. bei Einzelexport die eine Route.</summary>
    private RouteItemViewModel _route => _routes[0];

    /// <summary>
    /// Export einer oder (bei EXPORT ALLE) mehrerer Routen mit den Ausgabezielen aus <paramref name="vm"/>.
    /// </summary>
    public ExportRouteWindow(ExportRouteOptionsViewModel vm, IReadOnlyList<RouteItemViewModel> routes, bool exportAll,
        ISettingsService settings, IDeviceDetectionService detection, IDeviceFileTransfer transfer)
    {
        _vm = vm;
        _routes = routes;
        _exportAll = exportAll;
        _settings = settings;
        _detection = detection;
        _transfer = transfer;
        // DataContext is set before InitializeComponent, so the bindings created from the XAML see
        // vm from the start.
        DataContext = vm;
        InitializeComponent();
        _vm.PropertyChanged += OnVmPropertyChanged;
        // Removing the handler on close keeps later view model changes from starting device scans
        // for a closed window.
        Closed += (_, _) => _vm.PropertyChanged -= OnVmPropertyChanged;
        // Die Geräteliste wird beim Öffnen für ein bereits gewähltes USB-Ziel gefüllt.
        Opened += (_, _) => _ = RefreshDevicesIfNeededAsync();
    }

    /// <summary>
    /// Single-route form: wraps the route in a one-element list with exportAll false, so every
    /// single-export path works on it as _route.
    /// </summary>
    public ExportRouteWindow(ExportRouteOptionsViewModel vm, RouteItemViewModel route,
        ISettingsService settings, IDeviceDetectionService detection, IDeviceFileTransfer transfer)
        : this(vm, [route], false, settings, detection, transfer)
    {
    }

    private void OnTitleBarPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Starts a window drag only for a left-button press that does not land on an interactive
        // control, so buttons in the title bar still get their clicks.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed &&
            !Helpers.WindowDrag.IsOnInteractiveControl(e.Source))
            BeginMoveDrag(e);
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // SelectedProfile: bei USB sicherstellen das die Geräteliste aktuell ist
        if (e.PropertyName == nameof(ExportRouteOptionsViewModel.SelectedProfile))
            _ = RefreshDevicesIfNeededAsync();
    }

    /// <summary>
    /// Does nothing unless the view model currently shows the device list. Detection runs on a
    /// thread-pool thread through Task.Run, and SetDevices runs after the await.
    /// </summary>
    private async Task RefreshDevicesIfNeededAsync()
    {
        if (!_vm.IsDeviceListVisible) return;
        var devices = await Task.Run(() => _detection.DetectConnectedDevices());
        _vm.SetDevices(devices);
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

    private async void OnManageTargetsClick(object? sender, RoutedEventArgs e)
    {
        // Without a registered ExportProfileStore the button does nothing.
        var store = App.Services?.GetService<ExportProfileStore>();
        if (store is null) return;

        // The UI culture name is handed to the editor view model along with the store.
        string culture = Loc.Instance.Culture.Name;

        // Autoshaping-Parameter kommen aus den allgemeinen Einstellungen
        // (ShapingPointOptionKey) - der Editor bindet sie per Delegat.
        var vmProfile = new ExportProfilesEditorViewModel(store, culture);
        vmProfile.BindAutoshaping(
            () => _settings.Get("ShapingPointOptionKey", "AUTO"),
            v =>
            {
                // Each value the editor passes is written to settings and saved at once, outside
                // the profile store.
                _settings.Set("ShapingPointOptionKey", v);
                _settings.Save();
            });

        var editor = new ExportProfilesWindow(vmProfile);
        // Awaiting the modal dialog makes the reload below run only after the editor has closed.
        await editor.ShowDialog(this);

        // After editing return to dialog and reload so the new/changed/deleted targets are available immediately
        _vm.Reload(store.Profiles);
    }

    private void OnToggleFilterClick(object? sender, RoutedEventArgs e)
        => _vm.IsFilterActive = !_vm.IsFilterActive;

    private void OnOnlineHelpClick(object? sender, RoutedEventArgs e)
    {
        // Gemäß Vorgabe die deutsche Hilfeseite
        Helpers.Hilfe.Oeffne("https://www.routenportal.example/route-exportieren");
    }

    /// <summary>
    /// Nothing changes unless the user confirms the warning. SichereProfildatei is called with the
    /// store before RestoreFactoryDefaults, and Reload then shows the restored profiles.
    /// </summary>
    private async void OnRestoreFactoryClick(object? sender, RoutedEventArgs e)
    {
        var store = App.Services?.GetService<ExportProfileStore>();
        if (store is null) return;
        if (!await Helpers.MessageBox.ConfirmAsync(this,
            Loc.Instance["Ex_ConfirmRestoreFactoryDefaults"], icon: Helpers.MessageBoxIcon.Warning))
            return;
        ExportProfilesEditorViewModel.SichereProfildatei(store);
        store.RestoreFactoryDefaults();
        _vm.Reload(store.Profiles);
    }

    private void OnDeleteOtherLanguagesClick(object? sender, RoutedEventArgs e)
    {
        var store = App.Services?.GetService<ExportProfileStore>();
        if (store is null) return;
        string keep = Loc.Instance.Culture.Name;
        // Removes every profile whose Culture differs from the UI culture name, compared
        // case-insensitively: with culture de-DE, profiles marked en-US are removed while de-de
        // stays. ToList takes a snapshot first because Remove changes the collection being
        // filtered.
        foreach (var p in store.Profiles.Where(p =>
                     !string.Equals(p.Culture, keep, StringComparison.OrdinalIgnoreCase)).ToList())
            store.Remove(p);
        _vm.Reload(store.Profiles);
    }

    /// <summary>
    /// Creates a translated copy of each profile whose culture differs from the UI culture. The
    /// copy gets a new GUID, the target culture and a translated Description, and the source stays
    /// in the store with IsEnabled set to false.
    /// </summary>
    private async void OnTranslateClick(object? sender, RoutedEventArgs e)
    {
        var store = App.Services?.GetService<ExportProfileStore>();
        if (store is null) return;

        string zielKultur = Loc.Instance.Culture.Name;
        var zuTun = store.Profiles.Where(p =>
            !string.Equals(p.Culture, zielKultur, StringComparison.OrdinalIgnoreCase)).ToList();
        // With nothing to translate the method ends before any confirmation is shown.
        if (zuTun.Count == 0) return;
        if (!await Helpers.MessageBox.ConfirmAsync(this,
                Loc.Instance["Ex_Question_Translate"],
                title: Loc.Instance["Ex_Translate"], icon: Helpers.MessageBoxIcon.Warning))
            return;

        // using var disposes the translator when the method ends; the descriptions are translated
        // one after another, each call awaited.
        using var uebersetzer = new DeepLUebersetzer();
        var neue = new List<ExportProfile>();
        foreach (var quelle in zuTun)
        {
            var klon = quelle.Clone();
            // A fresh GUID keeps the clone distinct from its source profile, which remains in the
            // store.
            klon.GUID = Guid.NewGuid().ToString();
            klon.Culture = zielKultur;
            klon.Description = await uebersetzer.UebersetzeAsync(quelle.Description, quelle.Culture, zielKultur);

            // Die Fremdsprachversion wird deaktiviert, nicht gelöscht.
            neue.Add(klon);
            quelle.IsEnabled = false;
        }
        // Clones are added in one pass after all translations have finished, and the store is
        // saved once.
        foreach (var p in neue) store.Add(p);
        store.Save();

        _vm.Reload(store.Profiles);
    }

    /// <summary>Baut die von der <see cref="ExportRouteEngine"/> benötigte Route samt Kontext.</summary>
    private RouteExportInput BuildExportInput(RouteItemViewModel route)
    {
        // When MainWindowViewModel is not registered, POIs fall back to an empty list and the
        // routing profile, profile list, map mode and POI candidate source get no main-window
        // data.
        var main = App.Services?.GetService<MainWindowViewModel>();
        // An empty SourceFilePath is passed as null, and POISearchDistance defaults to 2.0 km when
        // the setting is missing.
        return new RouteExportInput(
            route.Name,
            route.SourceRoute,
            route.SourceTrack,
            route.Points,
            route.Waypoints)
        {
            Pois = main?.LoadedPois ?? [],
            RoutingProfile = main?.Routing.SelectedRoutingProfile,
            RoutingProfiles = main?.Routing.Profiles,
            MapMode = main?.Map.SelectedMode?.Mode,
            SourceFilePath = string.IsNullOrEmpty(route.SourceFilePath) ? null : route.SourceFilePath,
            PoiCorridorKm = _settings.Get("POISearchDistance", 2.0),
            PoiKandidatenQuelle = Services.TdmKorridorPois.Kandidatenquelle(main?.Database),
            SymbolKatalogQuelle = Services.TdmSymbolKatalogHelper.ErzeugeKatalog
        };
    }

    /// <summary>
    /// Single-export form bound to _route.
    /// </summary>
    private Task<ExportResult> GenerateAsync(ExportProfile profile) => GenerateAsync(profile, _route);

    /// <summary>
    /// Single export, preview, batch and profile-based cloud upload all generate through here. The
    /// input is built fresh for each call, and the road-name resolver is passed as whatever the
    /// service provider returns, possibly null.
    /// </summary>
    private Task<ExportResult> GenerateAsync(ExportProfile profile, RouteItemViewModel route) =>
        ExportRouteEngine.ExportAsync(profile, BuildExportInput(route),
            App.Services?.GetService<IRoadNameResolver>(),
            Loc.Instance.Culture.Name);

    /// <summary>Datei- bzw. Shortcut-Name der Route im exportierten Format (Prefix + Name + Endung).</summary>
    private static string DateinameFuer(ExportProfile profile, RouteItemViewModel route, string extension)
        => SanitizeFileName(profile.ExportFilenamePrefix + route.Name) + "." + extension;

    // -- Preview --------------------------------------------------------

    private async void OnPreviewClick(object? sender, RoutedEventArgs e)
    {
        // Preview generates the same content as an export but only displays it.
        var profile = _vm.SelectedProfile;
        if (profile is null) return;

        var L = Loc.Instance;
        // An unsupported format is reported instead of generated, as in OnExportClick.
        if (!ExportFormatRegistry.IsSupported(profile.ExportRouteFormat))
        {
            await InfoAsync(string.Format(L["Exp_FormatNotSupported"], profile.ExportRouteFormat));
            return;
        }

        try
        {
            var result = await GenerateAsync(profile);

            // DecodeExportContent turns the generated bytes into text for the preview window,
            // whose title depends on the format.
            await ExportPreviewWindow.ShowAsync(this,
                ExportPreviewViewModel.TitleForFormat(profile.ExportRouteFormat),
                ExportPreviewViewModel.DecodeExportContent(result.Content));
        }
        catch (Exception ex)
        {
            // Generation errors are logged with full detail but shown only by message, so they do
            // not escape the async void handler.
            DebugLog.Write($"ExportRouteWindow.Preview failed: {ex}");
            await InfoAsync(string.Format(L["Ex_PreviewFailed"], ex.Message));
        }
    }

    // -- select devices and folder -------------------------------------

    private async void OnSelectDevicesClick(object? sender, RoutedEventArgs e)
    {
        var store = App.Services?.GetService<ExportProfileStore>();
        if (store is null) return;

        // The device selector edits the store, hence the reload once it closes.
        await DeviceSelectorWindow.ShowAsync(this, store, _settings);
        _vm.Reload(store.Profiles);
    }

    // -- Export ---------------------------------------------------------

    private async void OnExportClick(object? sender, RoutedEventArgs e)
    {
        var profile = _vm.SelectedProfile;
        if (profile is null) return;

        // Exportiert wird das im Profil gespeicherte Exportformat; ein nicht unterstütztes wird nicht exportiert.
        var L = Loc.Instance;
        // The format check runs before the export-all branch, so a batch never starts with an
        // unsupported format.
        if (!ExportFormatRegistry.IsSupported(profile.ExportRouteFormat))
        {
            await InfoAsync(string.Format(L["Exp_FormatNotSupported"], profile.ExportRouteFormat));
            return;
        }

        // EXPORT ALLE: jede gewählte Route im Format des Zielprofils. ZIEL bestimmt WO.
        if (_exportAll)
        {
            await ExportAlleAsync(profile);
            return;
        }

        // Generation errors end the export before any destination is touched.
        ExportWriter writer;
        try
        {
            var result = await GenerateAsync(profile);
            // The writer writes all generated bytes into whatever stream a destination opens.
            writer = new ExportWriter(result.Extension, s => s.Write(result.Content, 0, result.Content.Length));
        }
        catch (Exception ex)
        {
            await InfoAsync(string.Format(L["Mw_ExportError"], ex.Message));
            return;
        }

        // Datei- bzw. Shortcut-Name gemäß Profil (Prefix + Name + Endung des gewählten Formats)
        string fileName = DateinameFuer(profile, _route, writer.Extension);

        try
        {
            // Every case that cannot reach its destination, or that the user cancels, returns
            // early; only a break leads on to the portal step and Close, so the dialog stays open
            // after a cancel or failure.
            switch (profile.ExportRouteTarget)
            {
                case ExportRouteTarget.FileSystem:
                {
                    // A null path means the save dialog was cancelled, or the saved file has no
                    // local path.
                    var savedPath = await ExportToFileSystemAsync(writer, fileName);
                    if (savedPath is null) return; // cancelled
                    if (profile.IsOpenAfterExportEnabled)
                        await OeffneNachExportAsync(profile, savedPath);
                    break;
                }
                case ExportRouteTarget.Device:
                    if (!await ExportToDeviceAsync(profile, writer, fileName))
                        return; // no device found or user cancelled
                    break;
                case ExportRouteTarget.InstantSharing:
                    // shared is the number of folders written, shown in the success message.
                    if (!ExportToInstantSharing(writer, fileName, out var shared))
                    {
                        await InfoAsync(L["Exp_NoInstantSharing"]);
                        return;
                    }
                    await InfoAsync(string.Format(L["Exp_ExportedToFolders"], shared));
                    break;
                case ExportRouteTarget.BaseCamp:
                {
                    // The file is written to the temp folder under its export name and opened with
                    // the shell association.
                    var tempPath = WriteTempFile(writer, fileName);
                    TryOpen(tempPath);
                    break;
                }
                case ExportRouteTarget.Application:
                {
                    var tempPath = WriteTempFile(writer, fileName);
                    // The application comes from the profile's Extra data; without one the shell
                    // association opens the file.
                    var application = GetApplicationPath(profile);
                    if (!string.IsNullOrEmpty(application))
                        TryOpenWith(application, tempPath);
                    else
                        TryOpen(tempPath);
                    break;
                }
                case ExportRouteTarget.Cloud:
                    // Upload needs a loaded GPX source
                    if (!await ExportToCloudAsync(_route))
                        return;
                    break;
                default:
                    await InfoAsync(string.Format(L["Exp_TargetNotSupported"], profile.ExportRouteTarget));
                    return;
            }
        }
        catch (Exception ex)
        {
            // Destination errors, such as a failed device upload, are shown and leave the dialog
            // open.
            await InfoAsync(string.Format(L["Mw_ExportError"], ex.Message));
            return;
        }

        // Open in portal (optional, in addition to the target)
        if (profile.IsOpenInPortalEnabled && profile.ExportRouteTarget != ExportRouteTarget.Cloud)
        {
            if (!await ExportToCloudAsync(_route))
                return;
        }
        if (profile.IsOpenInPortalEnabled)
            TryOpen(TdPortalUrl.ForCulture(Loc.Instance.Culture.Name));

        // Reached only when the destination and the optional upload succeeded.
        Close();
    }

    /// <summary>
    /// EXPORT ALLE: schreibt jede der gewählten Routen (mindestens zwei Punkte) entsprechend der ZIEL-Art.
    /// </summary>
    private async Task ExportAlleAsync(ExportProfile profile)
    {
        var L = Loc.Instance;
        var ziel = profile.ExportRouteTarget;
        // The target is checked for batch support before any route is generated.
        if (!ExportStapelRegeln.IstZielImStapelUnterstuetzt(ziel))
        {
            // Ziel wird im Stapelexport nicht unterstützt
            await InfoAsync(string.Format(L["Exp_TargetNotSupported"], ziel));
            return;
        }
        // Routes with fewer than two points are skipped without notice; if none remain, the run
        // ends with the failure message.
        var routen = _routes.Where(r => r.Points.Count >= 2).ToList();
        if (routen.Count == 0)
        {
            await InfoAsync(L["Ex_ExportingTheRoutesFailed"]);
            return;
        }

        // Destination state is resolved once before the loop: ordner only for FileSystem, geraet
        // only for Device, freigabeOrdner only for InstantSharing. The per-route method relies on
        // the matching one being set and dereferences it with !.
        string? ordner = null;
        DetectedDevice? geraet = null;
        var freigabeOrdner = new List<string>();

        switch (ziel)
        {
            case ExportRouteTarget.FileSystem:
                ordner = await WaehleExportOrdnerAsync(profile.ExportRouteFormat);
                if (ordner is null) return; // abgebrochen
                break;

            case ExportRouteTarget.Device:
                // The device is taken from the view model once for the whole batch.
                geraet = _vm.SelectedDevice;
                if (geraet is null) { await InfoAsync(L["Settings_NoDeviceFound"]); return; }
                if (profile.IsExportToMemoryCardEnabled)
                {
                    // Speicherkarten-GPX-Ordner nutzen
                    string? cardFolder = await Task.Run(() => FindMemoryCardGpxFolder(geraet.RootPath));
                    if (cardFolder is null)
                    {
                        await InfoAsync(L["Usb_NoMemoryCard"]);
                        return;
                    }
                    // The with expression gives a copy of the device record whose GpxFolder points
                    // into the card; the device selected in the view model is left as it was.
                    geraet = geraet with { GpxFolder = cardFolder };
                }
                break;

            case ExportRouteTarget.InstantSharing:
                freigabeOrdner = SofortfreigabeOrdner();
                if (freigabeOrdner.Count == 0)
                {
                    await InfoAsync(L["Exp_NoInstantSharing"]);
                    return;
                }
                break;

            case ExportRouteTarget.Cloud:
                // The free-edition check runs once here. ExportToCloudAsync would otherwise show
                // the upgrade message for every route, even in silent mode.
                if (MainWindowViewModel.IsFreeEdition)
                {
                    await Helpers.MessageBox.ShowAsync(this,
                        L["TdCloud_GoProMessage"], L["TdCloud_GoProTitle"], Helpers.MessageBoxIcon.Information);
                    return;
                }
                break;
        }

        int gelungen = 0;
        int fehler = 0;
        // The ??= in the callback sets ersteDatei only for the first path reported; only the
        // FileSystem branch reports paths.
        string? ersteDatei = null;

        var fortschritt = ProgressInfoManager.Current;
        // The progress maximum is the route count, and Report passes gelungen + fehler, the number
        // of routes finished before the current one; with 5 routes the third report shows 2 of 5.
        fortschritt.Open(L["Ex_ProgressExportingRoutes"], 0, routen.Count, 0, nameof(ExportAlleAsync));
        try
        {
            foreach (var route in routen)
            {
                fortschritt.Report(L["Ex_ProgressExportingRoutes"] + ": " + route.Name, gelungen + fehler, nameof(ExportAlleAsync));

                bool ok;
                try
                {
                    ok = await ExportiereEineImStapelAsync(profile, route, ordner, geraet, freigabeOrdner, pfad => ersteDatei ??= pfad);
                }
                catch (Exception ex)
                {
                    // An exception from one route counts as a failure and is logged, so the batch
                    // can go on.
                    DebugLog.Write($"ExportRouteWindow.ExportAlle: '{route.Name}' wurde NICHT geschrieben: {ex}");
                    ok = false;
                }
                if (ok)
                    gelungen++;
                else
                    fehler++;

                // Je nach Ziel beim ersten Fehlschlag abbrechen
                if ((!ok && ExportStapelRegeln.BrichtBeimErstenFehlerAb(ziel)) || fortschritt.IsCancellationRequested)
                    break;
            }
        }
        finally
        {
            // The progress display is closed even when the loop throws.
            await fortschritt.CloseAsync(nameof(ExportAlleAsync));
        }

        // The chosen folder is stored under a per-format key, which WaehleExportOrdnerAsync reads
        // to preselect it next time.
        if (ordner is not null)
        {
            // Je Format ein eigener Stapelordner
            _settings.Set(ExportStapelRegeln.OrdnerSchluessel(profile.ExportRouteFormat), ordner);
            _settings.Save();
        }

        // Datei-Stapelexport mit aktivem 'Anzeigen': die erste exportierte Datei öffnen
        if (ordner is not null && ersteDatei is not null
            && profile.IsOpenAfterExportEnabled
            && profile.ProviderType == ExportRouteProviderType.DorsaTiaMobile)
            await OeffneNachExportAsync(profile, ersteDatei, routen[0]);

        // The summary depends on target, counts and format, so partial failures are reported here
        // rather than per route.
        await ZeigeStapelabschlussAsync(ziel, profile.ExportRouteFormat, gelungen, fehler, geraet);

        // Zusätzlich im Portal öffnen (optional)
        if (profile.IsOpenInPortalEnabled)
            TryOpen(TdPortalUrl.ForCulture(L.Culture.Name));

        // The dialog closes after every batch that reached the loop, whatever the counts.
        Close();
    }

    /// <summary>Schreibt/übergibt eine Route der EXPORT-ALLE-Fassung entsprechend der ZIEL-Art. Ist gelungen bei Erfolg.</summary>
    private async Task<bool> ExportiereEineImStapelAsync(ExportProfile profile, RouteItemViewModel route,
        string? ordner, DetectedDevice? geraet, List<string> freigabeOrdner, Action<string> geschrieben)
    {
        // Exceptions from generation, writing or upload are not caught here; ExportAlleAsync
        // counts them as failures.
        var result = await GenerateAsync(profile, route);
        var writer = new ExportWriter(result.Extension, s => s.Write(result.Content, 0, result.Content.Length));
        string fileName = DateinameFuer(profile, route, writer.Extension);

        switch (profile.ExportRouteTarget)
        {
            case ExportRouteTarget.FileSystem:
            {
                string pfad = NextAvailableFilename(Path.Combine(ordner!, fileName));
                using (var fs = File.Create(pfad))
                    writer.Write(fs);
                // Reports the written path so the caller can remember the first file.
                geschrieben(pfad);
                return true;
            }
            case ExportRouteTarget.Device:
            {
                // The temp file is deleted in finally whether or not the upload succeeds, and
                // deletion errors are ignored.
                string temp = Path.Combine(Path.GetTempPath(), fileName);
                try
                {
                    using (var fs = File.Create(temp))
                        writer.Write(fs);
                    // The upload runs on a thread-pool thread so the device copy does not block
                    // the dialog.
                    await Task.Run(() => _transfer.Upload(geraet!, temp));
                }
                finally
                {
                    try { if (File.Exists(temp)) File.Delete(temp); } catch { }
                }
                return true;
            }
            case ExportRouteTarget.InstantSharing:
            {
                foreach (var folder in freigabeOrdner)
                {
                    Directory.CreateDirectory(folder);
                    // using var inside the loop closes each file at the end of its iteration,
                    // before the next folder is written.
                    using var fs = File.Create(GetUniqueFilename(Path.Combine(folder, fileName)));
                    writer.Write(fs);
                }
                return true;
            }
            case ExportRouteTarget.BaseCamp:
                TryOpen(WriteTempFile(writer, fileName)); // je Route ein Aufruf der Zieldatei, wie beim Einzelexport
                return true;
            case ExportRouteTarget.Application:
            {
                string temp = WriteTempFile(writer, fileName);
                string? application = GetApplicationPath(profile);
                if (!string.IsNullOrEmpty(application))
                    TryOpenWith(application, temp);
                else
                    TryOpen(temp);
                return true;
            }
            case ExportRouteTarget.Cloud:
                // Cloud in a batch: no success message and no error dialogs, so the batch summary
                // is the only report; the result decides whether the route counts as exported.
                return await ExportToCloudAsync(route, stillBeiErfolg: true, meldeFehler: false);
            default:
                // Targets without a batch case count as failures.
                return false;
        }
    }

    /// <summary>
    /// Fragt den Stapelordner per Ordnerauswahl ab; vorgewählt wird der pro Exportformat gemerkte Stapelordner.
    /// </summary>
    private async Task<string?> WaehleExportOrdnerAsync(ExportRouteFormat format)
    {
        var L = Loc.Instance;
        var options = new FolderPickerOpenOptions
        {
            Title = L[ExportStapelRegeln.OrdnerdialogTitelSchluessel(format)],
            AllowMultiple = false,
        };

        // An empty setting, or a remembered folder that no longer exists, leaves the picker
        // without a start location.
        string letzter = _settings.Get<string>(ExportStapelRegeln.OrdnerSchluessel(format), "");
        if (!string.IsNullOrEmpty(letzter) && Directory.Exists(letzter))
        {
            try
            {
                options.SuggestedStartLocation =
                    await StorageProvider.TryGetFolderFromPathAsync(letzter);
            }
            catch (Exception ex)
            {
                // A remembered folder that cannot be resolved is logged and the picker still
                // opens.
                DebugLog.Write("ExportRouteWindow: Startordner '" + letzter + "' nicht nutzbar: " + ex.Message);
            }
        }

        var folders = await StorageProvider.OpenFolderPickerAsync(options);
        // Only a picked folder with an existing local path is returned; a cancel or a folder
        // without a local path gives null, which ExportAlleAsync treats as an abort.
        string? folder = folders.FirstOrDefault()?.TryGetLocalPath();
        return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : null;
    }

    /// <summary>Die Ordner der Sofortfreigabedienste (OneDrive/Google Drive/iCloud) mit gesetztem Haken.</summary>
    private List<string> SofortfreigabeOrdner()
    {
        var targets = new List<string>();
        // The three services are checked in this order, which is also the order in which files are
        // written. A service counts only when its enabled flag is true and its path setting is not
        // blank.
        AddIfEnabled("InstantSharingOneDriveEnabled", "InstantSharingOneDrivePath");
        AddIfEnabled("InstantSharingGoogleDriveEnabled", "InstantSharingGoogleDrivePath");
        AddIfEnabled("InstantSharingICloudDriveEnabled", "InstantSharingICloudDrivePath");
        return targets;

        void AddIfEnabled(string enabledKey, string pathKey)
        {
            if (_settings.Get(enabledKey, false))
            {
                // ?? turns a null value from the settings getter into an empty string before the
                // blank check.
                string path = _settings.Get(pathKey, "") ?? "";
                if (!string.IsNullOrWhiteSpace(path))
                    targets.Add(path);
            }
        }
    }

    /// <summary>Abschlussmeldung nach dem Routen-Stapelexport.</summary>
    private async Task ZeigeStapelabschlussAsync(ExportRouteTarget ziel, ExportRouteFormat format, int gelungen, int fehler, DetectedDevice? geraet)
    {
        var L = Loc.Instance;
        // Meldung je Ziel gemäß ExportStapelRegeln
        switch (ExportStapelRegeln.Abschlussmeldung(ziel, gelungen, fehler, format))
        {
            case ExportStapelMeldung.AnzahlExportiert:
                await InfoAsync($"{gelungen} {L["Ex_RoutesExported"]}.");
                break;
            case ExportStapelMeldung.AnzahlExportiertNachGeraet:
                // Without a device the label part stays empty.
                await InfoAsync($"{gelungen} {L["Ex_RoutesExportedTo"]} {geraet?.Label}.");
                break;
            case ExportStapelMeldung.ExportAbgeschlossen:
                await InfoAsync(L["Ex_ExportFinished"]);
                break;
            case ExportStapelMeldung.MitFehlernBeendet:
                await InfoAsync(L["Ex_ExportRoutesEndedWithErrors"]);
                break;
            case ExportStapelMeldung.Fehlgeschlagen:
                await InfoAsync(L["Ex_ExportingTheRoutesFailed"]);
                break;
        }
    }

    /// <summary>
    /// Returns null when the save dialog is cancelled, which OnExportClick treats as a silent
    /// abort; otherwise the file is written and its local path returned.
    /// </summary>
    private async Task<string?> ExportToFileSystemAsync(ExportWriter writer, string fileName)
    {
        var provider = StorageProvider;
        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Loc.Instance["Mw_ExportRouteTitle"],
            SuggestedFileName = fileName,
            DefaultExtension = writer.Extension,
        });
        if (file is null) return null;
        // await using disposes the stream asynchronously after Write returns.
        await using var stream = await file.OpenWriteAsync();
        writer.Write(stream);
        return file.TryGetLocalPath();
    }

    /// <summary>
    /// Opens the exported route after export (export profile flag IsOpenAfterExportEnabled).
    /// File-based exports are handed over to TDM where possible, everything else is opened in the default app.
    /// Export-All passes the first file written in the run.
    /// </summary>
    private Task OeffneNachExportAsync(ExportProfile profile, string savedPath) =>
        OeffneNachExportAsync(profile, savedPath, _route);

    /// <summary>
    /// Other provider types, or an unavailable handoff, simply open the file with the shell. If
    /// only the protocol route exists, a missing app leads to its store page and an installed one
    /// to a confirmation for the store page. Otherwise the file is handed over: a failure shows the
    /// reason, and the file-manager route tells the user where the file was placed.
    /// </summary>
    private async Task OeffneNachExportAsync(ExportProfile profile, string savedPath, RouteItemViewModel route)
    {
        if (profile.ProviderType != ExportRouteProviderType.DorsaTiaMobile)
        {
            TryOpen(savedPath);
            return;
        }

        var L = Loc.Instance;
        if (!TdmHandoffService.IstVerfuegbar)
        {
            TryOpen(savedPath);
            return;
        }

        if (TdmHandoffService.IstProtokollwegMoeglich() && !TdmHandoffService.IstUebergabeMoeglich())
        {
            if (!TdmHandoffService.IstTdmInstalliert())
            {
                if (!TdmHandoffService.OeffneStoreSeite())
                    await InfoAsync(L["Msg_StoreNotAvailable"]);
                return;
            }
            if (await Helpers.MessageBox.ConfirmAsync(this, L["Msg_TdmTooOld"], L["Mn_OpenRouteInTdm"], Helpers.MessageBoxIcon.Warning)
                && !TdmHandoffService.OeffneStoreSeite())
                await InfoAsync(L["Msg_StoreNotAvailable"]);
            return;
        }

        var ergebnis = TdmHandoffService.UebergebeDateiAnTdm(savedPath, route.Name);
        if (!ergebnis.Erfolg)
        {
            await InfoAsync(L["Msg_OpenRouteInTdmFailed"] + Environment.NewLine + Environment.NewLine + ergebnis.Grund);
            return;
        }
        if (ergebnis.Uebergabeweg == TdmHandoff.Weg.Dateimanager)
            await InfoAsync(string.Format(L["Msg_TdmHandoffFileReady"], ergebnis.Zielpfad));
    }

    private static void TryOpen(string path)
    {
        try
        {
            // UseShellExecute lets the operating system open the path with its associated
            // application, or open a URL in the browser; failures are only traced, never shown.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"OpenAfterExport failed: {ex.Message}");
        }
    }

    private static void TryOpenWith(string application, string file)
    {
        try
        {
            // The file path is quoted so a path with spaces arrives as one argument; if the start
            // fails, the shell association opens the file instead.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(application, $"\"{file}\"")
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"OpenWith failed: {ex.Message}");
            // Fallback: at least open with the associated application
            TryOpen(file);
        }
    }

    /// <summary>
    /// Writes into the system temp folder under the export file name; File.Create replaces an
    /// earlier temp file of that name, and the file is left in place for the opened application.
    /// </summary>
    private static string WriteTempFile(ExportWriter writer, string fileName)
    {
        string tempPath = Path.Combine(Path.GetTempPath(), fileName);
        using var fs = File.Create(tempPath);
        writer.Write(fs);
        return tempPath;
    }

    private static string? GetApplicationPath(ExportProfile profile)
    {
        // Reads the Application entry from the profile's JSON extras; a missing entry or a
        // non-string value gives null.
        if (profile.Extra is not null && profile.Extra.TryGetValue("Application", out var value) &&
            value.ValueKind == System.Text.Json.JsonValueKind.String)
            return value.GetString();
        return null;
    }

    /// <summary>
    /// Same steps as the device branch of the batch, but with messages: no selected device or no
    /// card GPX folder returns false after an info. Write and upload exceptions reach the catch in
    /// OnExportClick.
    /// </summary>
    private async Task<bool> ExportToDeviceAsync(ExportProfile profile, ExportWriter writer, string fileName)
    {
        var L = Loc.Instance;
        var device = _vm.SelectedDevice;
        if (device is null)
        {
            await InfoAsync(L["Settings_NoDeviceFound"]);
            return false;
        }

        if (profile.IsExportToMemoryCardEnabled)
        {
            // Use the GPX folder on the device's memory card
            string? cardFolder = await Task.Run(() => FindMemoryCardGpxFolder(device.RootPath));
            if (cardFolder is null)
            {
                await InfoAsync(L["Usb_NoMemoryCard"]);
                return false;
            }
            device = device with { GpxFolder = cardFolder };
        }

        string tempFile = Path.Combine(Path.GetTempPath(), fileName);
        try
        {
            using (var fs = File.Create(tempFile))
                writer.Write(fs);
            await Task.Run(() => _transfer.Upload(device, tempFile));
        }
        finally
        {
            try { if (File.Exists(tempFile)) File.Delete(tempFile); } catch { }
        }
        return true;
    }

    /// <summary>
    /// count ends equal to the number of folders written; false means no service is enabled, and
    /// nothing is written.
    /// </summary>
    private bool ExportToInstantSharing(ExportWriter writer, string fileName, out int count)
    {
        count = 0;
        var targets = SofortfreigabeOrdner();
        if (targets.Count == 0) return false;

        foreach (var folder in targets)
        {
            Directory.CreateDirectory(folder);
            using var fs = File.Create(GetUniqueFilename(Path.Combine(folder, fileName)));
            writer.Write(fs);
            count++;
        }
        return true;
    }

    private async void OnBrowseInternalClick(object? sender, RoutedEventArgs e)
    {
        var device = _vm.SelectedDevice;
        if (device is null) { await InfoAsync(Loc.Instance["Settings_NoDeviceFound"]); return; }
        // Opens the explorer at the device's current GpxFolder; the last argument is false here
        // and true in the memory-card view.
        var dialog = new UsbFileExplorerWindow(device, device.GpxFolder, false);
        await dialog.ShowDialog(this);
    }

    private async void OnBrowseMemoryCardClick(object? sender, RoutedEventArgs e)
    {
        var device = _vm.SelectedDevice;
        if (device is null) { await InfoAsync(Loc.Instance["Settings_NoDeviceFound"]); return; }

        // The card search touches the device, so it runs on a thread-pool thread.
        string? folder = await Task.Run(() => FindMemoryCardGpxFolder(device.RootPath));
        if (folder is null)
        {
            await InfoAsync(Loc.Instance["Usb_NoMemoryCard"]);
            return;
        }

        var dialog = new UsbFileExplorerWindow(device, folder, true);
        await dialog.ShowDialog(this);
    }

    private async void OnDeleteMemoryCardClick(object? sender, RoutedEventArgs e)
    {
        var device = _vm.SelectedDevice;
        if (device is null) { await InfoAsync(Loc.Instance["Settings_NoDeviceFound"]); return; }

        string? folder = await Task.Run(() => FindMemoryCardGpxFolder(device.RootPath));
        if (folder is null)
        {
            await InfoAsync(Loc.Instance["Usb_NoMemoryCard"]);
            return;
        }

        // Files are deleted only after this confirmation; a declined dialog leaves the card
        // unchanged.
        if (!await Helpers.MessageBox.ConfirmAsync(this,
            Loc.Instance["Usb_ConfirmDeleteMemoryCard"], Loc.Instance["Usb_DeleteMemoryCard"], Helpers.MessageBoxIcon.Warning))
            return;

        await Task.Run(() => DeleteFolderFiles(device.RootPath, folder));
    }

    private async void OnSelectUsbFolderClick(object? sender, RoutedEventArgs e)
    {
        var w = new UsbSelectDeviceWindow();
        bool ok = await w.ShowDialog<bool>(this);
        // Only a confirmed dialog with both a device and a non-empty folder updates the GPX folder
        // of the selected list item.
        if (!ok || w.SelectedDevice is null || string.IsNullOrEmpty(w.SelectedFolder)) return;

        // assign selected device and folder to the list item
        _vm.UpdateSelectedDeviceGpxFolder(w.SelectedFolder);
    }

    /// <summary>
    /// Finds the memory card folder of an MTP device and returns its GPX folder,
    /// or null if no memory card or no GPX folder on it is found.
    /// </summary>
    private static string? FindMemoryCardGpxFolder(string deviceId)
    {
        // MediaDevices is used only on Windows; on other platforms no card is reported.
        if (!OperatingSystem.IsWindows()) return null;
        MediaDevice? md = null;
        try
        {
            // Callers pass the device's RootPath, which is matched against the MediaDevice
            // DeviceId.
            md = MediaDevice.GetDevices().FirstOrDefault(x => x.DeviceId == deviceId);
            if (md is null) return null;
            md.Connect();
            // The card root is the first top-level storage whose lowercased name contains card,
            // memory or sd; a storage named SD Card matches through sd and card.
            string? cardRoot = md.GetDirectories("\\")
                .FirstOrDefault(s =>
                {
                    string name = Path.GetFileName(s).ToLowerInvariant();
                    return name.Contains("card") || name.Contains("memory") || name.Contains("sd");
                });
            if (cardRoot is null) return null;
            // The nested Garmin\GPX folder is tried before a GPX folder directly on the card root.
            foreach (string folder in new[] { Path.Combine(cardRoot, "Garmin", "GPX"), Path.Combine(cardRoot, "GPX") })
                if (md.DirectoryExists(folder)) return folder;

            // The card root exists (SD is mounted) but neither GPX folder — never mapped to a random root folder as GPX destination
            return null;
        }
        catch
        {
            // Any MTP error is reported the same way as a missing card.
            return null;
        }
        finally
        {
            // Disconnecting is attempted in finally, and its own errors are ignored.
            try { md?.Disconnect(); } catch { }
        }
    }

    private static void DeleteFolderFiles(string deviceId, string folder)
    {
        if (!OperatingSystem.IsWindows()) return;
        MediaDevice? md = null;
        try
        {
            md = MediaDevice.GetDevices().FirstOrDefault(x => x.DeviceId == deviceId);
            if (md is null) return;
            md.Connect();
            if (!md.DirectoryExists(folder)) return;
            foreach (string f in md.GetFiles(folder))
            {
                // A file that cannot be deleted is skipped so the remaining files are still tried.
                try { md.DeleteFile(f); } catch { }
            }
        }
        catch
        {
        }
        finally
        {
            // Other errors end the call silently; disconnecting is still attempted.
            try { md?.Disconnect(); } catch { }
        }
    }

    /// <summary>
    /// Shared info box; every message from this dialog uses the export-route title.
    /// </summary>
    private Task InfoAsync(string message)
        => Helpers.MessageBox.ShowAsync(this, message, Loc.Instance["Mw_ExportRouteTitle"], Helpers.MessageBoxIcon.Information);

    /// <summary>
    /// Uploads the route (its GPX track or route source) to the cloud. Returns false in the free edition,
    /// when no GPX source is available or the upload did not succeed.
    /// </summary>
    private async Task<bool> ExportToCloudAsync(RouteItemViewModel route, bool stillBeiErfolg = false, bool meldeFehler = true)
    {
        var L = Loc.Instance;
        // The free edition gets the upgrade message and false, even when called silently from a
        // batch.
        if (MainWindowViewModel.IsFreeEdition)
        {
            await Helpers.MessageBox.ShowAsync(this,
                L["TdCloud_GoProMessage"], L["TdCloud_GoProTitle"], Helpers.MessageBoxIcon.Information);
            return false;
        }

        string name = route.Name ?? string.Empty;
        // The first route point supplies the location sent with the upload; a route without points
        // sends 0, 0.
        var first = route.Points.Count > 0 ? route.Points[0] : null;
        double lat = first?.Latitude ?? 0;
        double lon = first?.Longitude ?? 0;

        var cloud = App.Services?.GetService<CloudGpxService>();
        if (cloud is null)
        {
            // Without a registered cloud service the target counts as unsupported.
            await InfoAsync(string.Format(L["Exp_TargetNotSupported"], _vm.SelectedProfile?.ExportRouteTarget));
            return false;
        }

        // Fortschritt nur für einen einzelnen Upload – ein Stapelvorgang zeigt seinen eigenen
        bool zeigeFortschritt = !stillBeiErfolg;
        if (zeigeFortschritt)
            ProgressInfoManager.Current.Open(L["TdCloud_Uploading"], 0, 0, 0, nameof(ExportToCloudAsync));
        bool ok;
        try
        {
            var metriken = Helpers.CloudUploadMetriken.AusListeneintrag(route);
            // A source track takes precedence over a source route.
            if (route.SourceTrack is not null)
            {
                ok = await cloud.UploadTrackAsync(route.SourceTrack, name,
                    string.Empty, string.Empty, true, lat, lon, metriken);
            }
            else if (route.SourceRoute is { } gpxRoute)
            {
                ok = await cloud.UploadRouteAsync(gpxRoute, name,
                    string.Empty, string.Empty, true, lat, lon, metriken);
            }
            else
            {
                if (zeigeFortschritt)
                    ProgressInfoManager.Current.Close(nameof(ExportToCloudAsync));
                // Without either source the route fails, and the message depends on meldeFehler.
                if (meldeFehler)
                    await Helpers.MessageBox.ShowAsync(this,
                        L["TdCloud_UploadNoSource"], L["TdCloud_Title"], Helpers.MessageBoxIcon.Warning);
                else
                    DebugLog.Write($"ExportRouteWindow.ExportToCloud: '{name}' ohne Quelle.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are written to the cloud diagnostics log and count as a failed upload.
            CloudDiagnostics.Log($"ExportRouteWindow.ExportToCloud caught: {ex}");
            ok = false;
        }
        finally
        {
            if (zeigeFortschritt)
                ProgressInfoManager.Current.Close(nameof(ExportToCloudAsync));
        }

        if (!ok)
        {
            // The failure message names the diagnostics log path so the user can find the details.
            string logPath = CloudGpxService.DiagnosticsLogPath;
            if (meldeFehler)
                await Helpers.MessageBox.ShowAsync(this,
                    string.Format(L["TdCloud_UploadFailedWithLog"], logPath), L["TdCloud_Title"], Helpers.MessageBoxIcon.Warning);
            return false;
        }

        // A batch passes stillBeiErfolg, so it gets no per-route success message.
        if (!stillBeiErfolg)
            await InfoAsync(string.Format(L["TdCloud_Uploaded"], name));
        return true;
    }

    private async void OnUploadToCloudClick(object? sender, RoutedEventArgs e)
    {
        var profile = _vm.SelectedProfile;
        // Needs a selected profile and the view model's permission for cloud upload.
        if (profile is null || !_vm.IsCloudUploadAllowed) return;

        var L = Loc.Instance;
        var cloud = App.Services?.GetService<CloudGpxService>();
        if (cloud is null)
            return;
        // All routes with export-all, otherwise only the first.
        IReadOnlyList<RouteItemViewModel> routen = _exportAll ? _routes : [_route];

        int fehler = 0;
        ProgressInfoManager.Current.Open(L["TdCloud_Uploading"], 0, routen.Count, 0, nameof(OnUploadToCloudClick));
        try
        {
            foreach (var route in routen)
            {
                bool ok;
                try
                {
                    // Routes without SourceRoute go through ExportToCloudAsync, which uploads a
                    // track or fails for lack of a source; routes with one upload the
                    // profile-generated content together with the GPX route.
                    if (route.SourceRoute is null)
                    {
                        ok = await ExportToCloudAsync(route, stillBeiErfolg: true, meldeFehler: false);
                    }
                    else
                    {
                        var result = await GenerateAsync(profile, route);
                        // The generated bytes are read as UTF-8, and a leading byte order mark
                        // character is removed before the text is sent.
                        string content = System.Text.Encoding.UTF8.GetString(result.Content).TrimStart('\uFEFF');
                        var first = route.Points.Count > 0 ? route.Points[0] : null;
                        ok = await cloud.UploadExportedRouteAsync(
                            route.SourceRoute, content,
                            profile.ExportFilenamePrefix + route.Name,
                            string.Empty, string.Empty,
                            profile.DisplayName,
                            ExportCloudRegeln.AnbieterKurzname(profile.ProviderType),
                            profile.ExportFormatShortName ?? profile.ExportRouteFormat.ToString(),
                            first?.Latitude ?? 0, first?.Longitude ?? 0,
                            Helpers.CloudUploadMetriken.AusListeneintrag(route));
                    }
                }
                catch (Exception ex)
                {
                    CloudDiagnostics.Log($"ExportRouteWindow.UploadToCloud: {ex}");
                    ok = false;
                }
                if (!ok) fehler++;
                // The progress counter advances for every route, successful or not.
                ProgressInfoManager.Current.Increment(nameof(OnUploadToCloudClick));
            }
        }
        finally
        {
            ProgressInfoManager.Current.Close(nameof(OnUploadToCloudClick));
        }

        // Any failure shows one warning with the log path and leaves the dialog open.
        if (fehler > 0)
        {
            await Helpers.MessageBox.ShowAsync(this,
                string.Format(L["TdCloud_UploadFailedWithLog"], CloudGpxService.DiagnosticsLogPath),
                L["TdCloud_Title"], Helpers.MessageBoxIcon.Warning);
            return;
        }
        // The success text names the route for a single upload and otherwise gives the count, for
        // example 3.
        await InfoAsync(string.Format(L["TdCloud_Uploaded"], routen.Count == 1 ? routen[0].Name : routen.Count.ToString()));
        Close();
    }

    private static string SanitizeFileName(string name)
    {
        // Splits on every character the platform forbids in file names and rejoins with
        // underscores, so Tour/Nord becomes Tour_Nord. A name that ends up empty or blank is
        // replaced by route.
        string s = string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
        return string.IsNullOrWhiteSpace(s) ? "route" : s;
    }
}
