/*
 * Code-behind for the settings panel. It turns button clicks into dialogs, file pickers and
 * background jobs that act on the view model's database and the process-wide settings service, and
 * it reports each outcome in a message box. When the DataContext becomes a SettingsViewModel,
 * InitializeForViewModel hooks the view model's events to this view and to the main window,
 * restores which sections are expanded, and loads the known devices. Backup, restore, orphan
 * cleanup, file migration and reset share one shape: find the owning window, ask or pick, run the
 * work under BackupProgressDialog, then summarise. Expander open and closed states are saved
 * through SettingsExpanderState, and _appliedExpanderState filters out events that change nothing.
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
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Backup;

namespace DorsaTia.App.Views;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// Schlüssel aus dem Katalog, die ein Restore <b>nicht</b> anfasst: Fensterposition und der
    /// Offline-Kartenordner (der liegt beim Benutzer, nicht im Backup).
    /// </summary>
    private static readonly HashSet<string> SettingsNotRestored = new(StringComparer.OrdinalIgnoreCase)
    {
        "OfflineMapsFolder", "WindowX", "WindowY", "WindowWidth", "WindowHeight", "WindowState"
    };

    public SettingsView()
    {
        InitializeComponent();
        // Expanders are subscribed here, before any view model arrives. RestoreExpanderStates
        // later sets IsExpanded on expanders that are already wired, and the cache in
        // _appliedExpanderState keeps those programmatic changes from being saved back.
        WireExpanderPersistence();
        // The DataContext can change at any time. InitializeForViewModel ignores a repeat of the
        // same instance and moves the PropertyChanged subscription to a new one.
        DataContextChanged += (_, _) => InitializeForViewModel();
    }

    /// <summary>Eltern-Fenster eines (Dialog-)Controls – Backup-Dialoge brauchen ihn für den modalen Parent.</summary>
    private static Window? OwnerOf(Avalonia.Visual v) =>
        v.FindAncestorOfType<Window>();

    /// <summary>Verdrahtet die Diagnose-Hooks für <c>TdbError</c>, einmalig beim ersten Backup-/Restore-/Bereinigungs-Klick.</summary>
    private static void EnsureDiagnosticsWired()
    {
        // The logger is assigned only when none is set, so a logger installed elsewhere is kept
        // and repeated clicks do not reassign it.
        if (TdbDiag.Logger == null)
            TdbDiag.Logger = DebugLog.Write;
    }

    /// <summary>
    /// The backup flow checks the database and saves pending settings. It then inspects the
    /// database off the UI thread to fill the options dialog, asks for a target .tdb file, writes
    /// the backup under a progress dialog, and reports the path, file size and manifest summary.
    /// </summary>
    private async void OnCreateBackupClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = OwnerOf(this);
        var db = vm.Database;
        // Without an owner window no modal dialog can be shown, so the click does nothing. The
        // database itself is checked inside the try block so that the user gets a hint.
        if (owner == null)
            return;

        EnsureDiagnosticsWired();
        var loc = Loc.Instance;
        try
        {
            // A missing or not yet initialized database produces an informational hint, not an
            // error.
            if (db == null || !db.IsInitialized)
            {
                await MessageBox.ShowAsync(owner, loc["Bk_Message_BackupNoDatabase"],
                    loc["Bk_Text_Hint"], MessageBoxIcon.Information);
                return;
            }

            // Schwebende Änderungen zur Platte, sonst sieht der Lauf veraltete Werte.
            App.Services?.GetService<ISettingsService>()?.Save();

            // Was zu sehen ist, steht VOR dem Klick im Dialog.
            var manifest = await Task.Run(() => TdbBackupWriter.Inspect(db));
            // ForBackup seeds the dialog from the inspected manifest. The same options object is
            // read again after the dialog closes to get the user's choice.
            var options = BackupOptionsDialogViewModel.ForBackup(manifest);
            // A false result means the dialog was cancelled; nothing has been written at this
            // point.
            if (!await BackupOptionsDialog.ShowAsync(owner, options))
                return;

            var top = owner.StorageProvider;
            var picker = new FilePickerSaveOptions
            {
                Title = loc["Bk_Title_CreateBackup"],
                SuggestedFileName = $"DorsaTia-{DateTime.Now:yyyy-MM-dd}.tdb",
                DefaultExtension = "tdb",
                ShowOverwritePrompt = true,
                FileTypeChoices = new[] { TdbFileType() }
            };
            // The picker returns null when it is cancelled.
            var file = await top.SaveFilePickerAsync(picker);
            if (file == null)
                return;
            // TryGetLocalPath yields null for storage items that have no filesystem path. Such
            // picks end the flow, because the writer takes a path string.
            var target = file.TryGetLocalPath();
            if (string.IsNullOrEmpty(target))
                return;

            // This is read after the dialog has closed, so it holds the optional components as the
            // user left them.
            var optional = options.SelectedOptionalComponents;
            // RunAsync hands the job a report callback. Each writer step is turned into localized
            // text by BackupTexts.BackupProgress before it reaches the dialog. The returned value
            // is what TdbBackupWriter.Create returned, and it feeds ManifestSummary below.
            var done = await BackupProgressDialog.RunAsync(owner, loc["Bk_Title_BackupInProgress"],
                loc["Bk_Text_BackupPleaseWait"],
                report => TdbBackupWriter.Create(db, target, optional,
                    step => report(BackupTexts.BackupProgress(step))));

            // The size comes from the written file on disk, not from the manifest, so it matches
            // what the user will find at the target path.
            var size = TdbFormat.Bytes(new FileInfo(target).Length);
            await MessageBox.ShowAsync(owner,
                string.Format(loc["Bk_Message_BackupCreated"], target, size,
                              BackupTexts.ManifestSummary(done)),
                loc["Bk_Text_Success"], MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Failures from the inspection, the dialogs or the writer all land here. The full
            // exception goes to the log and only its message goes to the user.
            DebugLog.Write($"Settings.CreateBackup failed: {ex}");
            await MessageBox.ShowAsync(owner, string.Format(loc["Bk_Message_BackupFailed"], ex.Message),
                loc["Bk_Text_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The restore flow picks a .tdb file, reads its manifest, lets the user choose components and
    /// confirm, and runs the restore under a progress dialog. Restored settings are then applied,
    /// the database info is refreshed, and a restart notice is shown.
    /// </summary>
    private async void OnRestoreBackupClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = OwnerOf(this);
        var db = vm.Database;
        // Unlike backup, a null database ends the click silently, and IsInitialized is not checked
        // before restoring.
        if (owner == null || db == null)
            return;

        EnsureDiagnosticsWired();
        var loc = Loc.Instance;
        try
        {
            // "Wiederherstellen" ist eine allgemeine Aktion – die Datei wählt der Benutzer.
            var top = owner.StorageProvider;
            var picker = new FilePickerOpenOptions
            {
                Title = loc["Bk_Title_RestoreBackup"],
                AllowMultiple = false,
                FileTypeFilter = new[] { TdbFileType() }
            };
            var files = await top.OpenFilePickerAsync(picker);
            // FirstOrDefault covers the empty list a cancelled picker returns. A null or empty
            // local path ends the flow.
            var source = files.FirstOrDefault()?.TryGetLocalPath();
            if (string.IsNullOrEmpty(source))
                return;

            TdbManifest manifest;
            // Reading the manifest has its own try block, so an unreadable file gets the
            // invalid-backup message instead of the generic restore failure.
            try
            {
                manifest = TdbRestoreRunner.ReadManifest(source);
            }
            catch (Exception readEx)
            {
                DebugLog.Write($"Settings.RestoreBackup: Sicherung unlesbar: {readEx}");
                await MessageBox.ShowAsync(owner,
                    string.Format(loc["Bk_Message_BackupFileInvalid"], readEx.Message),
                    loc["Bk_Text_Error"], MessageBoxIcon.Error);
                return;
            }

            // ForRestore builds the choices from what the chosen backup file contains.
            var options = BackupOptionsDialogViewModel.ForRestore(manifest);
            if (!await BackupOptionsDialog.ShowAsync(owner, options))
                return;

            var selected = options.SelectedComponents;
            // With no component selected there is nothing to restore, so the flow stops before the
            // confirmation prompt.
            if (selected.Count == 0)
                return;

            // The titles of the selected components are joined for the prompt; for example, two
            // components give "A, B" inside the confirmation text.
            var areas = string.Join(", ", selected.Select(BackupTexts.ComponentTitle));
            if (!await MessageBox.ConfirmAsync(owner,
                    string.Format(loc["Bk_Question_RestoreConfirm"], areas),
                    loc["Bk_Text_Question"], MessageBoxIcon.Warning))
                return;

            // The selection is copied into a new HashSet for the runner, and progress steps are
            // localized through RestoreProgress.
            var result = await BackupProgressDialog.RunAsync(owner, loc["Bk_Title_RestoreInProgress"],
                loc["Bk_Text_BackupPleaseWait"],
                report => TdbRestoreRunner.Restore(db, source, new HashSet<TdbComponent>(selected),
                    step => report(BackupTexts.RestoreProgress(step))));

            // When the runner reports no safety copy, "-" is shown in its place in both the
            // failure and the success message.
            var safety = result.SafetyCopyPath ?? "-";
            // A failed result is reported with the runner's error text and returns before any
            // settings are applied or the info is refreshed.
            if (!result.Success)
            {
                await MessageBox.ShowAsync(owner,
                    string.Format(loc["Bk_Message_RestoreFailed"], result.Error, safety),
                    loc["Bk_Text_Error"], MessageBoxIcon.Error);
                return;
            }

            var summary = BackupTexts.RestoreSummary(result);
            // A non-null MovedAsideFolder is appended to the summary on its own line.
            if (result.MovedAsideFolder != null)
                summary += Environment.NewLine +
                           string.Format(loc["Bk_Restore_MovedAside"], result.MovedAsideFolder);
            // Settings are applied only when the runner handed back settings JSON. The summary
            // then gains the applied and not-applied counts.
            if (result.RestoredSettingsJson != null)
            {
                var (applied, notApplied) = ApplyRestoredSettings(result.RestoredSettingsJson);
                summary += Environment.NewLine + string.Format(loc["Bk_Restore_SettingsApplied"], applied, notApplied);
            }

            // The info is refreshed so the panel shows the restored database's figures. The final
            // message also tells the user that a restart is required.
            vm.RefreshDatabaseInfo();
            await MessageBox.ShowAsync(owner,
                string.Format(loc["Bk_Message_RestoreDone"], summary, safety) +
                Environment.NewLine + Environment.NewLine + loc["Bk_Text_RestartRequired"],
                loc["Bk_Text_Hint"], MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.RestoreBackup failed: {ex}");
            // The catch path has no runner result, so the safety-copy slot of the message shows
            // "-".
            await MessageBox.ShowAsync(owner,
                string.Format(loc["Bk_Message_RestoreFailed"], ex.Message, "-"),
                loc["Bk_Text_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Übernimmt die <c>settings.json</c> aus der Sicherung – jeden Schlüssel außer Fensterposition und
    /// Offline-Kartenordner. <c>AverageDrivingSpeed</c> wird zuletzt an die eingestellte Einheit angeglichen.
    /// </summary>
    internal static (int Applied, int NotApplied) ApplyRestoredSettings(string json)
    {
        // Without a settings service nothing can be applied, and (0, 0) is returned without
        // parsing the JSON.
        var settings = App.Services?.GetService<ISettingsService>();
        if (settings == null)
            return (0, 0);

        int applied = 0, notApplied = 0;
        // Parse throws on malformed JSON, and that exception reaches the caller; in the restore
        // flow the outer catch shows it. The document is disposed when the method ends, which is
        // why each value is cloned before it is stored.
        using var document = System.Text.Json.JsonDocument.Parse(json);
        // Only top-level properties are visited. A nested object is passed to Set as one value.
        foreach (var pair in document.RootElement.EnumerateObject())
        {
            // Excluded keys count as not applied. For example, a file with WindowX, WindowY and
            // three other keys yields (3, 2) if all three are accepted.
            if (SettingsNotRestored.Contains(pair.Name))
            {
                notApplied++;
                continue;
            }
            try
            {
                // Clone detaches the element from the document, so it stays valid after the using
                // statement disposes the document.
                settings.Set(pair.Name, pair.Value.Clone());
                applied++;
            }
            catch (Exception setEx)
            {
                // A key the service rejects is counted and logged, and the loop continues with the
                // next key.
                notApplied++;
                DebugLog.Write($"Settings.ApplyRestoredSettings({pair.Name}) failed: {setEx.Message}");
            }
        }

        // The speed adjustment runs after all keys are set, so it sees the restored DistanceUnit.
        // It is skipped when the backup holds no AverageDrivingSpeed.
        if (document.RootElement.TryGetProperty("AverageDrivingSpeed", out _))
        {
            // The flag counts only when it is present and literally true. A missing flag, false,
            // or any other JSON kind reads as false.
            bool storedInKmh = document.RootElement.TryGetProperty("AverageSpeedStoredInKmh", out var flag)
                               && flag.ValueKind == System.Text.Json.JsonValueKind.True;
            // DistanceUnit falls back to "km" when no value is stored.
            RegionalVorgaben.ImportiertesTempoAngleichen(settings, storedInKmh,
                settings.Get<string>("DistanceUnit", "km"));
        }

        // One save after the loop writes all applied keys and the adjusted speed together.
        settings.Save();
        return (applied, notApplied);
    }

    /// <summary>
    /// The backup save picker and the restore open picker share this, so both filter on *.tdb under
    /// the same localized label.
    /// </summary>
    private static FilePickerFileType TdbFileType() =>
        new(Loc.Instance["Bk_FileType_Tdb"]) { Patterns = new[] { "*.tdb" } };

    /// <summary>
    /// Runs the integrity check under a progress dialog and, if orphaned POI image files are found,
    /// offers to delete only those after showing their count and total size.
    /// </summary>
    private async void OnCleanupOrphansClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = OwnerOf(this);
        var db = vm.Database;
        if (owner == null || db == null)
            return;

        EnsureDiagnosticsWired();
        var loc = Loc.Instance;
        try
        {
            var report = await BackupProgressDialog.RunAsync(owner, loc["Bk_Integrity_TitleFindings"],
                loc["Bk_Text_BackupPleaseWait"],
                progress => DatabaseIntegrityChecker.Check(db, step => progress(BackupTexts.IntegrityProgress(step))));

            var orphans = report.OrphanPoiImages;
            // When no orphans are found, the flow ends with a hint and no deletion prompt.
            if (orphans.Count == 0)
            {
                await MessageBox.ShowAsync(owner, loc["Bk_Message_NoOrphans"],
                                           loc["Bk_Text_Hint"], MessageBoxIcon.Information);
                return;
            }

            // The total is the sum of each file's Bytes before formatting; for example, files of
            // 1000 and 2500 bytes give 3500.
            var size = TdbFormat.Bytes(orphans.Sum(f => f.Bytes));
            if (!await MessageBox.ConfirmAsync(owner,
                    string.Format(loc["Bk_Question_DeleteOrphans"], orphans.Count, size),
                    loc["Bk_Text_Question"], MessageBoxIcon.Warning))
                return;

            // DeleteFiles returns how many files were deleted and lists the ones it could not
            // delete. Both counts appear in the message.
            var deleted = DatabaseIntegrityChecker.DeleteFiles(orphans, out var failed);
            await MessageBox.ShowAsync(owner,
                string.Format(loc["Bk_Message_OrphansDeleted"], deleted, failed.Count),
                loc["Bk_Text_Hint"], MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.CleanupOrphans failed: {ex}");
            // For this action the user sees only the exception message; the log keeps the full
            // exception.
            await MessageBox.ShowAsync(owner, ex.Message, loc["Bk_Text_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Verschiebt die Dateien der Datenbank in den Datenbank-Ordner, sofern nötig; vorher wird nachgefragt.
    /// </summary>
    private async void OnMigrateDatabaseFilesClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = OwnerOf(this);
        var db = vm.Database;
        if (owner == null || db == null)
            return;

        EnsureDiagnosticsWired();
        var loc = Loc.Instance;
        try
        {
            // Check runs off the UI thread and says whether any files need moving, with the record
            // count and byte total used in the prompt.
            var check = await Task.Run(() => DatabaseFilesMigrator.Check(db));
            if (!check.Needed)
            {
                // When no migration is needed, the folder structure is still created before the
                // hint is shown.
                DatabaseFileHelper.EnsureFoldersCreated();
                await MessageBox.ShowAsync(owner, loc["Bk_Message_MigrationNotNeeded"],
                    loc["Bk_Text_Hint"], MessageBoxIcon.Information);
                return;
            }

            // The prompt names the target root folder and the amount to move. Declining leaves all
            // files where they are.
            if (!await MessageBox.ConfirmAsync(owner,
                    string.Format(loc["Bk_Message_DatabaseFilesMigrationOffer"], DatabaseFileHelper.RootFolderPath,
                                  check.Records, TdbFormat.Bytes(check.Bytes)),
                    loc["Bk_Text_Question"], MessageBoxIcon.Warning))
                return;

            var report = await BackupProgressDialog.RunAsync(owner, loc["Bk_Title_DatabaseFilesMigration"],
                loc["Bk_Text_DatabaseFilesMigrationRunning"],
                progress => DatabaseFilesMigrator.Migrate(db,
                    step => progress(BackupTexts.MigrationProgress(step))));

            // A failed report shows the migrator's error text and skips the summary.
            if (!report.Success)
            {
                await MessageBox.ShowAsync(owner,
                    string.Format(loc["Bk_Message_DatabaseFilesMigrationFailed"], report.Error),
                    loc["Bk_Text_Error"], MessageBoxIcon.Error);
                return;
            }

            var message = string.Format(loc["Bk_Message_DatabaseFilesMigrationDone"],
                DatabaseFileHelper.RootFolderPath, BackupTexts.MigrationSummary(report));
            // Unresolved entries are listed, but only the first 10. The count shown is the full
            // count, so 25 unresolved entries show 25 and list 10 lines.
            if (report.Unresolved.Count > 0)
                message += Environment.NewLine + Environment.NewLine +
                           string.Format(loc["Bk_Message_DatabaseFilesUnresolved"], report.Unresolved.Count,
                               string.Join(Environment.NewLine,
                                   report.Unresolved.Take(10).Select(BackupTexts.UnresolvedLine)));

            // The icon becomes a warning when anything stayed unresolved; otherwise it is
            // informational.
            await MessageBox.ShowAsync(owner, message, loc["Bk_Text_Hint"],
                report.Unresolved.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.MigrateDatabaseFiles failed: {ex}");
            await MessageBox.ShowAsync(owner, ex.Message, loc["Bk_Text_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Legt nach Rückfrage eine neue Datenbank an; die bisherige wird dabei gesichert.
    /// </summary>
    private async void OnDatabaseResetClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = OwnerOf(this);
        if (owner == null)
            return;

        var db = vm.Database;
        var loc = Loc.Instance;
        // The confirmation comes first, even before the database check, so the user is asked
        // before learning whether a reset is possible.
        if (!await MessageBox.ConfirmAsync(owner, loc["R2_Db_WarningDataLost"],
                loc["R2_Db_Question"], MessageBoxIcon.Question))
            return;

        // A missing or uninitialized database gets the same hint as in the backup flow, and no
        // reset runs.
        if (db == null || !db.IsInitialized)
        {
            await MessageBox.ShowAsync(owner,
                loc["Bk_Message_BackupNoDatabase"], loc["Bk_Text_Hint"], MessageBoxIcon.Information);
            return;
        }

        EnsureDiagnosticsWired();
        try
        {
            var app = App.Services;

            // Map POIs are cleared, open items are closed and pending settings are saved before
            // the reset runs. If no main view model is registered, the first two steps are
            // skipped.
            var mainVm = app?.GetService<MainWindowViewModel>();
            mainVm?.ClearPoisOnMap();

            mainVm?.CloseAllItems();

            app?.GetService<ISettingsService>()?.Save();

            // DatabaseReset.Run receives a name resolver (localized text first, else the English
            // default for the key), an icon provider, and the app version with three components,
            // for example 2.4.1. It also gets a progress callback that reuses the backup step
            // texts.
            var result = await BackupProgressDialog.RunAsync(owner, loc["Bk_Title_BackupInProgress"],
                loc["Bk_Text_BackupPleaseWait"],
                report => DatabaseReset.Run(db,
                    key => Loc.Instance.TryGet(key) ?? DefaultPoiData.EnglishName(key),
                    PoiIcons.EnsureBundledIcon,
                    typeof(App).Assembly.GetName().Version?.ToString(3),
                    step => report(BackupTexts.BackupProgress(step))));
            vm.RefreshDatabaseInfo();
            // CacheBackupFile, when present, is appended on its own line after BackupFile. The
            // message box has an empty caption.
            await MessageBox.ShowAsync(owner,
                loc["R2_Db_NewDbCreated"] + Environment.NewLine + Environment.NewLine +
                string.Format(loc["R2_Db_BackupCreated"],
                              result.BackupFile + (result.CacheBackupFile != null
                                                       ? Environment.NewLine + result.CacheBackupFile
                                                       : "")),
                "", MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.DatabaseReset failed: {ex}");
            await MessageBox.ShowAsync(owner,
                string.Format(loc["R2_Db_ResetFailed"], ex.Message), loc["Bk_Text_Error"],
                MessageBoxIcon.Error);
        }
    }

    /// <summary>Vehicle settings live in the process-wide ISettingsService (like the main window VM).</summary>
    private static ISettingsService? VehicleSettings => App.Services?.GetService<ISettingsService>();

    /// <summary>Vehicle controls are loaded from ISettingsService once per view instance.</summary>
    private bool _vehicleSettingsLoaded;
    /// <summary>
    /// This is the view model whose PropertyChanged this view currently handles. It is compared by
    /// reference to skip repeated DataContext events, and it is used to unsubscribe from the old
    /// instance.
    /// </summary>
    private SettingsViewModel? _wiredVm;
    /// <summary>Zuletzt angewendeter Aufklapp-Zustand je Bereich – Events ohne echte Änderung sind keine Benutzeraktion.</summary>
    private readonly Dictionary<string, bool> _appliedExpanderState = new();
    /// <summary>
    /// Guards WireExpanderPersistence so the expander events are subscribed only once per view.
    /// </summary>
    private bool _expanderPersistenceWired;

    /// <summary>Download-Adressen von ffmpeg.exe und ffprobe.exe.</summary>
    internal const string FfmpegDownloadUrl = "https://www.panel.example/downloads/ffmpeg.exe";
    internal const string FfprobeDownloadUrl = "https://www.panel.example/downloads/ffprobe.exe";

    /// <summary>
    /// Runs on the first Loaded event only. Later Loaded events leave the checkbox as it is.
    /// </summary>
    private void OnVehicleSettingsLoaded(object? sender, RoutedEventArgs e)
    {
        if (_vehicleSettingsLoaded)
            return;

        // The flag is set before the checkbox is touched. OnSpeedCameraFinderCheckChanged ignores
        // every event until this flag is true.
        _vehicleSettingsLoaded = true;
        try
        {
            var speedCheck = this.FindControl<CheckBox>("SpeedCameraFinderCheck");
            if (speedCheck != null)
                speedCheck.IsChecked = VehicleSettings?.Get<bool>("IsSpeedCameraFinderEnabled", true) ?? true;
        }
        catch (Exception ex)
        {
            // A failure here is only logged, and the checkbox keeps its XAML state.
            DebugLog.Write($"OnVehicleSettingsLoaded failed: {ex}");
        }
    }

    /// <summary>
    /// Schaltet die Blitzerhinweise: beim Klick gleich an den MainWindowViewModel weitergeben.
    /// </summary>
    private void OnSpeedCameraFinderCheckChanged(object? sender, RoutedEventArgs e)
    {
        // Events raised before the stored value has been loaded are ignored, so the initial
        // checkbox state does not overwrite the setting.
        if (!_vehicleSettingsLoaded)
            return;

        // The property pattern binds the nullable IsChecked. An indeterminate (null) state is
        // stored and forwarded as false.
        if (sender is not CheckBox { IsChecked: var isChecked })
            return;

        var settings = VehicleSettings;
        if (settings == null)
            return;
        // The new value is saved at once instead of waiting for a later save.
        settings.Set("IsSpeedCameraFinderEnabled", isChecked ?? false);
        settings.Save();

        // The value is forwarded only when this view sits in a Window whose DataContext is the
        // main window's view model.
        if (TopLevel.GetTopLevel(this) is Window window &&
            window.DataContext is MainWindowViewModel vm)
        {
            vm.IsSpeedCameraFinderEnabled = isChecked ?? false;
        }
    }

    /// <summary>
    /// Raised by OnCloseClick and by OnOpenCacheExplorerClick; this view does not remove itself.
    /// </summary>
    public event EventHandler? CloseRequested;

    private void InitializeForViewModel()
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // For the same instance all hookups below already exist, and running them again would
        // attach duplicate handlers.
        if (ReferenceEquals(_wiredVm, vm))
            return;

        // Detach von einer vorherigen Instanz.
        if (_wiredVm != null)
            _wiredVm.PropertyChanged -= OnSettingsVmPropertyChanged;

        _wiredVm = vm;
        vm.PropertyChanged += OnSettingsVmPropertyChanged;

        // Expander states are restored before anything else reads the view model, using the view
        // model's offline flag and navigation target.
        RestoreExpanderStates(vm);

        // Known devices are handed to the view model only when the store is registered.
        var knownDevicesStore = App.Services?.GetService<KnownDevicesStore>();
        if (knownDevicesStore != null)
            vm.SetKnownDevices(knownDevicesStore.Devices);

        vm.RefreshLicenseInfo();

        // These handlers capture this view and are attached once for each new view model instance.
        vm.CloudDriveUnavailable += async message =>
        {
            // The window is looked up when the event fires, so it reflects where the view is
            // attached at that moment.
            var w = this.FindAncestorOfType<Window>();
            if (w != null)
                await MessageBox.ShowAsync(w, message, "", MessageBoxIcon.Warning);
        };

        vm.GoogleDriveFolderPickRequested += async () =>
        {
            await PickGoogleDriveFolderAsync(vm);
        };

        // These requests are forwarded to the main window. When the view is not inside one, they
        // are dropped.
        vm.ExportDatabaseRequested += () =>
        {
            (this.FindAncestorOfType<Window>() as MainWindow)?.InvokeExportDatabaseFromSettings();
        };
        vm.ImportDatabaseRequested += () =>
        {
            (this.FindAncestorOfType<Window>() as MainWindow)?.InvokeImportDatabaseFromSettings();
        };
        vm.OpenDatabaseViewerRequested += () =>
        {
            (this.FindAncestorOfType<Window>() as MainWindow)?.InvokeOpenDatabaseViewerFromSettings();
        };
        vm.ImportBaseCampRequested += () =>
        {
            (this.FindAncestorOfType<Window>() as MainWindow)?.InvokeImportBaseCampFromSettings();
        };
        vm.AutomaticRoutingToggled += (on) =>
        {
            (this.FindAncestorOfType<Window>() as MainWindow)?.ApplyAutomaticRoutingFromSettings(on);
        };

        // The database info is refreshed last, after all handlers are in place.
        vm.RefreshDatabaseInfo();
    }

    // ---- API-Keys: Anbieter-Links ----------------------------------------------------
    // Buttons neben den Key-Feldern öffnen die Konto-Seite des jeweiligen Anbieters.

    private void OnRequestAzureKeyClick(object? sender, RoutedEventArgs e) =>
        OpenUrl("https://azure.microsoft.com/services/azure-maps/");

    private void OnRequestHereKeyClick(object? sender, RoutedEventArgs e) =>
        OpenUrl("https://developer.here.com/");

    private void OnRequestGoogleKeyClick(object? sender, RoutedEventArgs e) =>
        OpenUrl("https://developers.google.com/maps/get-started");

    private void OnRequestGraphHopperKeyClick(object? sender, RoutedEventArgs e) =>
        OpenUrl("https://www.graphhopper.com/dashboard/");

    private void OnRequestCesiumKeyClick(object? sender, RoutedEventArgs e) =>
        OpenUrl("https://cesium.com/ion/tokens");

    private void OnResetSynchronizeAllClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ResetSynchronizeAll();
    }

    /// <summary>
    /// Uses the shared sharing-folder picker. A cancelled pick leaves the stored directory
    /// unchanged.
    /// </summary>
    private async void OnBrowseSynchronizeAllClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        var folder = await PickSharingFolderAsync("OneDrive", vm.SynchronizeAllDirectory);
        if (folder != null)
            vm.SynchronizeAllDirectory = folder;
    }

    /// <summary>
    /// This only raises a request on the view model. The main window does the work through the
    /// handler wired in InitializeForViewModel; the next three handlers follow the same pattern.
    /// </summary>
    private void OnDatabaseExportClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.RequestExportDatabase();
    }

    private void OnDatabaseImportClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.RequestImportDatabase();
    }

    private void OnDatabaseViewerClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.RequestOpenDatabaseViewer();
    }

    private void OnBaseCampImportClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.RequestImportBaseCamp();
    }

    /// <summary>
    /// Entfernt nach Rückfrage alle Hashtags aus der Datenbank.
    /// </summary>
    private async void OnDatabaseCleanupHashTagsClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = this.FindAncestorOfType<Window>();
        var db = vm.Database;
        if (owner == null || db == null)
            return;

        // The confirmation has no caption (null is passed), and declining leaves every tag in
        // place.
        if (!await MessageBox.ConfirmAsync(owner, Loc.Instance["Set_Db_ConfirmDeleteHashtags"], null,
                MessageBoxIcon.Warning))
            return;

        try
        {
            // Each collected name is deleted separately and the returned counts are added. For
            // example, returns of 4, 2 and 1 report 7.
            int removed = 0;
            foreach (var name in HashTagHelper.CollectAll(db))
                removed += HashTagHelper.DeleteInDatabase(db, name);

            // The info is refreshed before the result message, so the panel is current when the
            // box appears.
            vm.RefreshDatabaseInfo();
            await MessageBox.ShowAsync(owner,
                string.Format(Loc.Instance["Set_Db_HashtagsDeleted"], removed), "",
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.CleanupHashTags failed: {ex}");
            await MessageBox.ShowAsync(owner, ex.Message, "", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Prüft die offene Datenbank und zeigt die Zusammenfassung des Ergebnisses.
    /// </summary>
    private async void OnDatabaseIntegrityClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = this.FindAncestorOfType<Window>();
        var db = vm.Database;
        if (owner == null || db == null)
            return;

        try
        {
            // No progress callback is passed here (null); Task.Run keeps the check off the UI
            // thread. The orphan cleanup runs the same check under a progress dialog.
            var report = await Task.Run(() => DatabaseIntegrityChecker.Check(db, null));
            await MessageBox.ShowAsync(owner, string.Format(Loc.Instance["Set_Db_IntegrityResult"], BackupTexts.IntegritySummary(report)), "",
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.IntegrityCheck failed: {ex}");
            await MessageBox.ShowAsync(owner, ex.Message, "", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Führt VACUUM auf der offenen Datenbank aus und zeigt danach die Dateigröße.
    /// </summary>
    private async void OnDatabaseVacuumClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = this.FindAncestorOfType<Window>();
        var db = vm.Database;
        if (owner == null || db == null)
            return;

        try
        {
            // Vacuum runs on a worker thread. The size is read from the database file afterwards,
            // so it shows the compacted size.
            await Task.Run(() => db.Vacuum());
            vm.RefreshDatabaseInfo();
            var fi = new System.IO.FileInfo(db.FilePath);
            string size = SettingsViewModel.FormatBytes(fi.Length);
            await MessageBox.ShowAsync(owner, string.Format(Loc.Instance["Set_Db_VacuumDone"], size), "",
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Settings.Vacuum failed: {ex}");
            await MessageBox.ShowAsync(owner, ex.Message, "", MessageBoxIcon.Error);
        }
    }

    private async void OnOpenLogClick(object? sender, RoutedEventArgs e)
    {
        await OpenLogTargetAsync(DebugLog.FilePath);
    }

    private async void OnOpenLogFolderClick(object? sender, RoutedEventArgs e)
    {
        // GetDirectoryName can return null. The empty string then makes OpenLogTargetAsync return
        // without starting anything.
        await OpenLogTargetAsync(Path.GetDirectoryName(DebugLog.FilePath) ?? "");
    }

    private async Task OpenLogTargetAsync(string target)
    {
        try
        {
            if (string.IsNullOrEmpty(target))
                return;
            // UseShellExecute lets the operating system open the file or folder with its
            // associated program.
            var psi = new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true };
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            // Only the message is logged here. The user sees a warning, provided the view sits in
            // a window.
            DebugLog.Write("Settings.OpenLog failed: " + ex.Message);
            var w0 = this.FindAncestorOfType<Window>();
            if (w0 != null)
                await MessageBox.ShowAsync(w0, string.Format(Loc.Instance["Set_Error_OpenLogfileFailed"], ex.Message), "", MessageBoxIcon.Warning);
        }
    }

    /// <summary>Expander key => view, in one place for restore and persistence.</summary>
    private IReadOnlyDictionary<string, Expander?> ExpanderByKey() => new Dictionary<string, Expander?>
    {
        ["General"] = ExpGeneral, ["Features"] = ExpFeatures, ["ApiKeys"] = ExpApiKeys,
        ["Device"] = ExpDevice, ["ImportExport"] = ExpImportExport, ["Conversions"] = ExpConversions,
        ["Routing"] = ExpRouting, ["Offline"] = ExpOffline, ["Database"] = ExpDatabase,
        ["TrackAnimation"] = ExpTrackAnimation, ["Video"] = ExpVideo, ["Diagnostics"] = ExpDiagnostics, ["Info"] = ExpInfo
    };

    /// <summary>Verdrahtet Expanded/Collapsed jedes Bereichs einmal mit dem Schlüssel, den der Expander trägt.</summary>
    private void WireExpanderPersistence()
    {
        if (_expanderPersistenceWired)
            return;
        _expanderPersistenceWired = true;
        foreach (var (key, expander) in ExpanderByKey())
        {
            // The null-forgiving operator relies on every mapped expander existing in the XAML.
            // Each lambda captures its own key from the loop.
            expander!.Expanded += (_, _) => PersistExpanderState(key, true);
            expander.Collapsed += (_, _) => PersistExpanderState(key, false);
        }
    }

    /// <summary>Merken – ohne Zustandsänderung bleibt es bei einem Wörterbuch-Vergleich.</summary>
    private void PersistExpanderState(string key, bool expanded)
    {
        // A repeated event for a state that is already recorded returns here; for example,
        // Expanded on a section known to be open.
        if (_appliedExpanderState.TryGetValue(key, out var known) && known == expanded)
            return;
        // The state is recorded before the settings lookup, so the cache stays current even when
        // no service is available.
        _appliedExpanderState[key] = expanded;

        var settings = App.Services?.GetService<ISettingsService>();
        if (settings == null)
            return;
        // SettingsExpanderState owns the key format under which the state is stored.
        SettingsExpanderState.Persist(settings, key, expanded);
    }

    /// <summary>
    /// Stellt die aufgeklappten Bereiche wieder her. Bei <c>IsOfflineSectionExpanded</c> ist der Offline-Bereich
    /// aufgeklappt; gibt der Aufrufer einen Bereich vor, ist nur dieser aufgeklappt.
    /// </summary>
    private void RestoreExpanderStates(SettingsViewModel vm)
    {
        var settings = App.Services?.GetService<ISettingsService>();
        if (settings == null)
            return;

        var byKey = ExpanderByKey();
        // Only sections listed in SettingsExpanderState.Sections that have a view here are
        // restored. Each gets its stored state, or its default when nothing is stored.
        foreach (var (key, openByDefault) in SettingsExpanderState.Sections)
        {
            if (!byKey.TryGetValue(key, out var expander))
                continue;
            bool expanded = SettingsExpanderState.Restore(settings, key, openByDefault);
            // The state is recorded before IsExpanded is set, so the Expanded or Collapsed event
            // that follows matches the cache and is not saved again.
            _appliedExpanderState[key] = expanded;
            expander!.IsExpanded = expanded;
        }

        // The offline override opens that section without saving it, because the cache already
        // holds true when the event arrives.
        if (vm.IsOfflineSectionExpanded && byKey.TryGetValue("Offline", out var offline))
        {
            _appliedExpanderState["Offline"] = true;
            offline!.IsExpanded = true;
        }
        // A navigation target overrides everything above: only that section is open. For example,
        // "Database" leaves Database expanded and the other twelve collapsed. An unknown key is
        // ignored.
        if (vm.NavigationSectionKey is { } target && byKey.ContainsKey(target))
        {
            foreach (var (key, expander) in byKey)
            {
                bool open = key == target;
                _appliedExpanderState[key] = open;
                expander!.IsExpanded = open;
            }
        }
    }

    private async void OnBrowseElevationDataClick(object? sender, RoutedEventArgs e)
    {
        // If the data file exists, its folder is opened. Otherwise the main window downloads the
        // data, and the displayed filename is refreshed afterwards.
        string filePath = DorsaTia.Elevation.ElevationDataConfiguration.ElevationDataFilePath;
        if (File.Exists(filePath))
        {
            try
            {
                // The folder is opened through the shell, and any failure is ignored.
                Process.Start(new ProcessStartInfo(Path.GetDirectoryName(filePath)!) { UseShellExecute = true });
            }
            catch
            {
                // ignore
            }
        }
        else if (this.FindAncestorOfType<Window>() is MainWindow mainWindow)
        {
            await mainWindow.DownloadElevationDataAsync();
            (DataContext as SettingsViewModel)?.RefreshElevationDataFilename();
        }
    }

    private async void OnBrowseCurvyDataClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm || TopLevel.GetTopLevel(this) is not { } top)
            return;

        IStorageFolder? startFolder = null;
        // The picker's start folder is derived from the displayed path. Null means the picker
        // chooses its own start.
        var startPath = Maps.CurvyDataLocator.PickerStartFolder(vm.CurvyDataPathDisplay, null);
        if (startPath != null)
            startFolder = await top.StorageProvider.TryGetFolderFromPathAsync(startPath);

        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Instance["Settings_CurvyDataPath"],
            AllowMultiple = false,
            SuggestedStartLocation = startFolder,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(Loc.Instance["CurvyManage_PmtilesFileType"]) { Patterns = new[] { "*.pmtiles" } }
            }
        });

        // A cancelled picker or a pick without a local path leaves the current path untouched.
        var chosen = files?.FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(chosen))
            return;

        // Gleicher Pfad wie zuvor: Datei neu lesen statt umstellen.
        if (string.Equals(chosen, vm.CurvyDataPath, StringComparison.OrdinalIgnoreCase))
            vm.ReloadCurvyData();
        else
            vm.CurvyDataPath = chosen;
    }

    private void OnResetCurvyDataClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ResetCurvyDataPath();
    }

    private void OnResetOneDriveClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ResetOneDriveSharing();
    }

    private void OnResetGoogleDriveClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ResetGoogleDriveSharing();
    }

    private void OnResetICloudClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ResetICloudSharing();
    }

    private async void OnBrowseOneDriveClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var folder = await PickSharingFolderAsync("OneDrive", vm.InstantSharingOneDrivePath);
        if (folder != null)
            vm.InstantSharingOneDrivePath = folder;
    }

    private async void OnBrowseGoogleDriveClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var folder = await PickSharingFolderAsync("GoogleDrive", vm.InstantSharingGoogleDrivePath);
        if (folder != null)
            vm.InstantSharingGoogleDrivePath = folder;
    }

    private async void OnBrowseICloudClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        // The drive name only appears in the picker title; all three browse handlers share one
        // picker.
        var folder = await PickSharingFolderAsync("iCloud Drive", vm.InstantSharingICloudDrivePath);
        if (folder != null)
            vm.InstantSharingICloudDrivePath = folder;
    }

    /// <summary>
    /// Ordnerdialog für die Sofort-Übertragung. Startet, wenn schon ein vorhandener Ordner hinterlegt ist, in diesem Ordner.
    /// </summary>
    private async Task<string?> PickSharingFolderAsync(string driveName, string? currentPath)
    {
        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return null;

        IStorageFolder? start = null;
        // A stored path that no longer exists is ignored, and the picker opens at its default
        // location.
        if (!string.IsNullOrEmpty(currentPath) && Directory.Exists(currentPath))
            start = await owner.StorageProvider.TryGetFolderFromPathAsync(currentPath);

        var folders = await owner.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = driveName + " - " + Loc.Instance["Settings_BrowseSharingFolder"],
            AllowMultiple = false,
            SuggestedStartLocation = start
        });
        // Returns null when the picker is cancelled or the picked folder has no local path.
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }

    /// <summary>Dedizierter Ordnerauswahldialog für Google Drive (betriebssystemunabhängig).</summary>
    private async Task PickGoogleDriveFolderAsync(SettingsViewModel vm)
    {
        // Without a window the sharing option is switched back off, just as when no folder is
        // chosen below.
        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
        {
            vm.InstantSharingGoogleDriveEnabled = false;
            return;
        }

        var folders = await owner.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Instance["Settings_SelectGoogleDriveFolder"],
            AllowMultiple = false
        });
        var path = folders.FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(path))
        {
            // An empty pick turns the option off and explains that the folder is not available.
            vm.InstantSharingGoogleDriveEnabled = false;
            await MessageBox.ShowAsync(owner,
                Loc.Instance["Settings_GoogleDriveNotAvailable"], "",
                MessageBoxIcon.Warning);
            return;
        }

        vm.InstantSharingGoogleDrivePath = path;
    }

    private async void OnSearchHomeLocationClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var parent = this.FindAncestorOfType<Window>();
        if (parent == null)
            return;

        // Resolved with GetRequiredService, which throws if the service is not registered.
        var geocoding = App.Services.GetRequiredService<DorsaTia.Core.Services.IGeocodingService>();
        double curLat = vm.HomeLatitude;
        double curLon = vm.HomeLongitude;

        var dialogVm = new LocationSearchViewModel(geocoding, curLat, curLon, App.Services.GetRequiredService<ISettingsService>())
        {
            IsCreateNewRoute = false,
            WaypointLabel = Loc.Instance["LocSearch_MyLocation"]
        };

        // No RouteGeometry — markers only
        var window = new LocationSearchWindow(dialogVm, curLat, curLon, curLat, curLon);
        // A false or cancelled result leaves the home location unchanged.
        if (!await window.ShowDialog<bool>(parent))
            return;

        vm.HomeLatitude = dialogVm.ResultLatitude;
        vm.HomeLongitude = dialogVm.ResultLongitude;
        vm.HomeAddressLine1 = dialogVm.ResultName;
        // The second address line is the coordinates with six decimals in invariant culture, for
        // example 47.123456, 8.654321, so the decimal separator is always a dot.
        vm.HomeAddressLine2 = dialogVm.ResultLatitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture) + ", "
                              + dialogVm.ResultLongitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);

        // The map pin is updated only when the view is hosted in the main window.
        if (this.FindAncestorOfType<Window>() is MainWindow mainWindow)
            mainWindow.SetHomeLocationVisual(dialogVm.ResultLatitude, dialogVm.ResultLongitude);
    }

    private void OnEditLicenseClick(object? sender, RoutedEventArgs e)
    {
        var parent = this.FindAncestorOfType<Window>();
        if (parent == null)
            return;
        var dlg = new LicenseUtilityWindow();
        // ShowDialog is not awaited, so the handler returns while the dialog is still open.
        dlg.ShowDialog(parent);
    }

    private void OnClearHomeLocationClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // Clearing empties both text lines and puts the coordinates back to fixed default values.
        // The pin is then removed from the map.
        vm.HomeAddressLine1 = "";
        vm.HomeAddressLine2 = "";
        vm.HomeLatitude = 48.14;
        vm.HomeLongitude = 11.58;

        if (this.FindAncestorOfType<Window>() is MainWindow mainWindow)
            mainWindow.RemoveHomePin();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        // The host receives the request; there is no confirmation and no save step here.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Exportiert die gespeicherten Einstellungen in eine .tds-Datei.
    /// </summary>
    private async void OnExportSettingsClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            var einst = App.Services?.GetService<ISettingsService>();
            if (einst == null)
                return;

            var fenster = TopLevel.GetTopLevel(this);
            if (fenster == null)
                return;
            var top = fenster.StorageProvider;

            var picker = new FilePickerSaveOptions
            {
                Title = Loc.Instance["Set_Title_ExportSettings"],
                SuggestedFileName = "MySettings.tds",
                DefaultExtension = "tds",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType(Loc.Instance["Set_Filter_SettingsTds"]) { Patterns = new[] { "*.tds" } }
                }
            };
            var file = await top.SaveFilePickerAsync(picker);
            // A cancelled picker or a pick without a local path ends the export without writing
            // anything.
            var ziel = file?.TryGetLocalPath();
            if (string.IsNullOrEmpty(ziel))
                return;

            // Erst speichern, damit der Export den aktuellen Stand enthält.
            einst.Save();
            // The snapshot is taken after the save and written to the chosen .tds path.
            TdsSettingsFile.Export(einst.Snapshot(), ziel);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"SettingsView.ExportSettings failed: {ex}");
            // Errors are shown only when the top level is a Window; otherwise they are only
            // logged.
            if (TopLevel.GetTopLevel(this) is Window ownerWindow)
                await MessageBox.ShowAsync(ownerWindow, Loc.Instance["Set_Error_ExportSettingsFailed"] + ": " + ex.Message,
                    "DorsaTia",
                    MessageBoxIcon.Error);
        }
    }

    private async void OnImportSettingsClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            var einst = App.Services?.GetService<ISettingsService>();
            var fenster = TopLevel.GetTopLevel(this);
            if (einst == null || fenster == null)
                return;
            var top = fenster.StorageProvider;

            var picker = new FilePickerOpenOptions
            {
                Title = Loc.Instance["Set_Title_ImportSettings"],
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(Loc.Instance["Set_Filter_SettingsTds"]) { Patterns = new[] { "*.tds" } }
                }
            };
            var files = await top.OpenFilePickerAsync(picker);
            var pfad = files?.FirstOrDefault()?.TryGetLocalPath();
            if (string.IsNullOrEmpty(pfad))
                return;

            // The .tds content is read and handed to the migrator, which writes into the settings
            // service. Retired map-mode entries are then scrubbed, and one save follows.
            DorsaTia.Core.Services.LegacySettingsMigrator.RestoreFromTds(TdsSettingsFile.Read(pfad), einst);

            DorsaTia.Core.Maps.MapModeRetired.ScrubSettings(einst);

            einst.Save();

            var ownerWindow = fenster as Window;
            // The restart question is asked only when the top level is a Window. Answering no
            // keeps the running session, but the imported values are already saved.
            bool restartNow = ownerWindow != null && await MessageBox.ConfirmAsync(ownerWindow,
                Loc.Instance["Set_SettingsLoadedSuccessfully"],
                "DorsaTia",
                MessageBoxIcon.Question);
            if (restartNow)
                Neustart.Anwendung("Einstellungen importiert");
        }
        catch (Exception ex)
        {
            DebugLog.Write($"SettingsView.ImportSettings failed: {ex}");
            if (TopLevel.GetTopLevel(this) is Window ownerWindow)
                await MessageBox.ShowAsync(ownerWindow, Loc.Instance["Set_Error_ExportSettingsFailed"] + ": " + ex.Message,
                    "DorsaTia",
                    MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Background USB detection. With several matches, <see cref="DeviceChooser"/> lets the user pick one;
    /// the chosen device is applied and remembered.
    /// </summary>
    private async void OnAutoDetectDeviceClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        // Detection runs on a worker thread. When no service is registered, the list is empty.
        var matches = await DetectAsync();
        if (matches.Count == 0)
        {
            await NoDeviceFoundAsync(owner);
            return;
        }

        // A single match is taken directly. Two or more open the chooser, and its null result
        // (cancel) ends the flow.
        var device = matches.Count == 1 ? matches[0] : await DeviceChooser.ChooseAsync(matches, owner);
        if (device == null)
            return;

        ApplyAndRemember(device, vm);
        await DeviceAppliedAsync(owner, device);
    }

    /// <summary>
    /// "Gerät auswählen..." – opens the USB device window; the selected device and folder are applied
    /// and saved as a known device.
    /// </summary>
    private async void OnSelectUsbDeviceClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        var window = new UsbSelectDeviceWindow();
        // Cancelling, no selected device, or an empty folder all end the flow without changes.
        if (!await window.ShowDialog<bool>(owner) || window.SelectedDevice == null || string.IsNullOrEmpty(window.SelectedFolder))
            return;

        // The selected folder becomes the device's GPX folder.
        var device = window.SelectedDevice with { GpxFolder = window.SelectedFolder };
        // The fields are filled from the copy, so the picked folder becomes the GPX folder while
        // PoiFolder stays as detected.
        ApplyAndRemember(device, vm);
        await DeviceAppliedAsync(owner, device);
    }

    /// <summary>
    /// "Übernehmen" – takes the label and both paths from the device fields and remembers them in the device list.
    /// </summary>
    private void OnApplyDeviceClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // CanApplyDevice gates the action; nothing is stored when it is false.
        if (!vm.CanApplyDevice)
            return;

        var store = App.Services?.GetService<KnownDevicesStore>();
        if (store == null)
            return;

        // AddOrUpdate runs first and SetKnownDevices second, so the displayed list matches the
        // store.
        store.AddOrUpdate(vm.BuildKnownDeviceFromFields());
        vm.SetKnownDevices(store.Devices);
    }

    /// <summary>
    /// Click on a known-device row to fill in its paths. Does not save.
    /// </summary>
    private void OnKnownDeviceRowClick(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // The row's DataContext carries the device. Rows bound to anything else are ignored.
        if (sender is not Control { DataContext: KnownDevice device })
            return;

        vm.SelectKnownDevice(device);
    }

    private void OnRemoveKnownDeviceClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // The button's Tag holds the device name, which is the key used for removal. A missing or
        // empty name does nothing.
        if (sender is not Button { Tag: string name } || string.IsNullOrEmpty(name))
            return;

        var store = App.Services?.GetService<KnownDevicesStore>();
        if (store == null)
            return;

        store.Remove(name);
        vm.SetKnownDevices(store.Devices);
    }

    private static Task<IReadOnlyList<DetectedDevice>> DetectAsync()
    {
        var service = App.Services?.GetService<IDeviceDetectionService>();
        // Without a detection service the result is an empty list, which the caller reports as no
        // device found.
        if (service == null)
            return Task.FromResult<IReadOnlyList<DetectedDevice>>(Array.Empty<DetectedDevice>());

        return Task.Run(() => service.DetectConnectedDevices());
    }

    /// <summary>Fills the device fields and remembers the device in the known-devices list.</summary>
    private void ApplyAndRemember(DetectedDevice device, SettingsViewModel vm)
    {
        // The fields are filled even when no store is registered; only the remembering step is
        // skipped.
        vm.ApplyDetectedDevice(device.Label, device.GpxFolder, device.PoiFolder);

        var store = App.Services?.GetService<KnownDevicesStore>();
        if (store == null)
            return;

        // Manufacturer is set only when the detected kind equals that exact string. Other kinds
        // store null.
        store.AddOrUpdate(new KnownDevice
        {
            Name = device.Label,
            Manufacturer = device.Kind == "Garmin" ? "Garmin" : null,
            RootPath = device.RootPath,
            GpxFolder = device.GpxFolder,
            PoiFolder = device.PoiFolder
        });
        vm.SetKnownDevices(store.Devices);
    }

    private static Task NoDeviceFoundAsync(Window owner)
    {
        return MessageBox.ShowAsync(owner,
            Loc.Instance["Settings_NoDeviceFound"],
            Loc.Instance["Settings_DeviceDetectTitle"],
            MessageBoxIcon.Information);
    }

    private static Task DeviceAppliedAsync(Window owner, DetectedDevice device)
    {
        return MessageBox.ShowAsync(owner,
            string.Format(Loc.Instance["Settings_DeviceDetected"], device.Label),
            Loc.Instance["Settings_DeviceDetectTitle"],
            MessageBoxIcon.Information);
    }

    private void OnOpenLocalCacheClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        if (string.IsNullOrEmpty(vm.LocalCacheFolder))
            return;

        try
        {
            // CreateDirectory does nothing for an existing folder, so the shell always has a
            // folder to open.
            Directory.CreateDirectory(vm.LocalCacheFolder);

            var psi = new ProcessStartInfo
            {
                FileName = vm.LocalCacheFolder,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch
        {
            // ignore
        }
    }

    private void OnAuthorProfileClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl("https://www.vendor.example");
    }

    private void OnWebsiteClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl("https://www.vendor.example");
    }

    private void OnMapsuiClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl("https://mapsui.com");
    }

    private void OnTermsOfUseClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl("https://www.product.example/terms-of-use");
    }

    /// <summary>
    /// The string is handed to the shell, so this opens URLs and local folders alike;
    /// OnOpenFfmpegFolderClick passes a folder. Any failure is swallowed.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch
        {
            // ignore
        }
    }

    private void OnRoutingHelpClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://www.product.example/routing-settings",
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch
        {
            // ignore
        }
    }

    private async void OnCleanupLocalCacheClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;

        // A cache folder that is missing or not set ends the click before any prompt.
        if (string.IsNullOrEmpty(vm.LocalCacheFolder) || !Directory.Exists(vm.LocalCacheFolder))
            return;

        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        // The confirmation is a window built in code. The yes button sets confirmed before closing
        // it, and closing the window any other way leaves confirmed false.
        bool confirmed = false;
        Window? confirm = null;
        var yesButton = new Button { Content = Loc.Instance["Suite_CacheDeleteYes"], Padding = new Avalonia.Thickness(20, 6), Background = Avalonia.Media.Brush.Parse("#FFE53935"), Foreground = Avalonia.Media.Brushes.White };
        var noButton = new Button { Content = Loc.Instance["Suite_Cancel"], Padding = new Avalonia.Thickness(20, 6) };
        // The handlers read confirm, which is assigned just below, before the window can be shown.
        yesButton.Click += (_, _) => { confirmed = true; confirm!.Close(); };
        noButton.Click += (_, _) => confirm!.Close();
        confirm = new Window
        {
            Title = "Cleanup Local Cache",
            Width = 420,
            Height = 170,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Background = Avalonia.Media.Brush.Parse("#FF282828"),
            Content = new StackPanel
            {
                Margin = new Avalonia.Thickness(20),
                Children =
                {
                    new TextBlock
                    {
                        Text = Loc.Instance["Suite_CacheDeleteQuestion"],
                        Foreground = Avalonia.Media.Brushes.WhiteSmoke,
                        FontSize = 14,
                        Margin = new Avalonia.Thickness(0, 0, 0, 16)
                    },
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 12,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        Children =
                        {
                            noButton,
                            yesButton
                        }
                    }
                }
            }
        };
        // Awaiting the dialog blocks this handler until the window closes, and only then is
        // confirmed read.
        await confirm.ShowDialog(owner);
        if (!confirmed)
            return;

        try
        {
            // Subfolders are deleted recursively, then top-level files, while the cache folder
            // itself stays. The first failure stops the deletion, and whatever is left stays on
            // disk.
            foreach (var dir in Directory.GetDirectories(vm.LocalCacheFolder))
            {
                Directory.Delete(dir, true);
            }
            foreach (var file in Directory.GetFiles(vm.LocalCacheFolder))
            {
                File.Delete(file);
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Null when the view is not hosted in the main window.
    /// </summary>
    private MainWindow? Hauptfenster => this.FindAncestorOfType<Window>() as MainWindow;

    private async void OnResetWindowPositionsClick(object? sender, RoutedEventArgs e)
    {
        // Vor dem Zurücksetzen der Fensterpositionen nachfragen.
        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        var loc = Loc.Instance;
        if (!await MessageBox.ConfirmAsync(owner, loc["AbEinst_Text_ResetWindowsPositions"],
                loc["AbEinst_Settings_Question"], MessageBoxIcon.Question))
            return;

        try
        {
            // Declining the prompt skips this step. A failure is only logged.
            WindowPositionManager.Current.ResetAll();
        }
        catch (Exception ex)
        {
            DebugLog.Write("Settings.ResetWindowPositions failed: " + ex.Message);
        }
    }

    private void OnLicenseShopClick(object? sender, RoutedEventArgs e) => OpenUrl(DorsaTia.App.Helpers.PremiumHinweis.ShopUrl);

    /// <summary>
    /// Empties both device fields. Neither the known-devices list nor the stored device settings change
    /// until "Übernehmen" is clicked.
    /// </summary>
    private void OnClearDeviceClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ClearDeviceFields();
    }

    /// <summary>Closes the settings and switches the main window's right area to its Cache Explorer view.</summary>
    private void OnOpenCacheExplorerClick(object? sender, RoutedEventArgs e)
    {
        // The main view model is fetched before CloseRequested is raised, so the lookup does not
        // depend on what closing does to this view's place in the tree.
        var mainVm = Hauptfenster?.DataContext as MainWindowViewModel;
        CloseRequested?.Invoke(this, EventArgs.Empty);
        if (mainVm == null)
            return;

        mainVm.ShowCacheExplorerView();
    }

    private void OnAllanexOptionsClick(object? sender, RoutedEventArgs e)
    {
        Hauptfenster?.AllanexOptionenOeffnen();
    }

    private async void OnBrowseVideoFolderClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        IStorageFolder? start = null;
        try
        {
            // A stored folder that no longer exists, or a lookup that throws, leaves the picker at
            // its default start.
            if (!string.IsNullOrEmpty(vm.LastVideoFolder) && Directory.Exists(vm.LastVideoFolder))
                start = await owner.StorageProvider.TryGetFolderFromPathAsync(vm.LastVideoFolder);
        }
        catch
        {
            start = null;
        }

        var folders = await owner.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Instance["AbEinst_Settings_Mp4Export"],
            AllowMultiple = false,
            SuggestedStartLocation = start
        });

        // The folder is kept only when the user picked one that has a local path.
        var path = folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
        if (!string.IsNullOrEmpty(path))
            vm.LastVideoFolder = path;
    }

    private async void OnDownloadFfmpegClick(object? sender, RoutedEventArgs e)
    {
        var owner = this.FindAncestorOfType<Window>();
        if (owner == null)
            return;

        var loc = Loc.Instance;
        // The helper asks the question itself and installs only after the user agrees.
        await Helpers.FfmpegInstallation.FrageUndInstalliereAsync(owner,
            loc["AbEinst_Settings_DownloadFFMPEG"], loc["AbEinst_Settings_Question"]);
    }

    private void OnOpenFfmpegFolderClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            var ordner = DorsaTia.App.ViewModels.MainWindowViewModel.FfmpegZielordner;
            // The folder is created first so there is always something to open.
            System.IO.Directory.CreateDirectory(ordner);
            OpenUrl(ordner);
        }
        catch (Exception ex)
        {
            DebugLog.Write("Settings.OpenFfmpegFolder failed: " + ex.Message);
        }
    }

    private void OnReloadTraceClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ReloadTrace();
    }

    private void OnClearTraceClick(object? sender, RoutedEventArgs e)
    {
        (DataContext as SettingsViewModel)?.ClearTrace();
    }

    /// <summary>
    /// Forwards <c>IsSpeedCameraFinderEnabled</c> to the main window's view model as soon as it changes.
    /// </summary>
    private void OnSettingsVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the speed camera flag is forwarded, and every other property change is ignored.
        // This path covers changes made through the view model and is separate from the checkbox
        // handler.
        if (e.PropertyName != nameof(SettingsViewModel.IsSpeedCameraFinderEnabled))
            return;
        if (sender is SettingsViewModel s && Hauptfenster?.DataContext is DorsaTia.App.ViewModels.MainWindowViewModel mainVm)
            mainVm.IsSpeedCameraFinderEnabled = s.IsSpeedCameraFinderEnabled;
    }
}
