/*
 * Runs the main window's database and editor commands. It adds the loaded routes to the GPX
 * database with a cancellable progress display, opens the database viewer, and exports or imports
 * the database on a background thread. Each database command first calls EnsureDatabaseAsync, and
 * any failure goes to ShowDatabaseErrorAsync. The undock hooks keep at most one editor window,
 * held in _editorWindow. The chosen synchronisation folder is kept in the settings under
 * "SynchronizeAllDirectory".
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Services.Database;
using DorsaTia.Data.Search;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;
using DorsaTia.App.Views.Database;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Only routes with a source route and at least one point are added. The method returns
    /// silently when the database can't be ensured or no route qualifies.
    /// </summary>
    internal async Task AddAllRoutesToDatabaseAsync()
    {
        if (!await EnsureDatabaseAsync())
            return;

        var routes = _vm.RoutesList.Items
            .Where(r => r.SourceRoute is not null && r.Points.Count > 0)
            .ToList();

        if (routes.Count == 0)
            return;

        try
        {
            // The user is asked how to handle names only when some route name already exists, and
            // an Undefined answer aborts before anything is written.
            var action = _vm.GpxDatabase.AnyRouteNameExists(routes.Select(r => r.Name))
                ? await DatabaseDialogs.ShowAddRoutesToDatabaseAsync(this)
                : AddRouteToDatabaseAction.InsertDefault;

            if (action.Action == AddItemToDatabaseAction.Undefined)
                return;

            var progress = ProgressInfoManager.Current.Open(
                Loc.Instance["Db_Progress_AddingRouteToDatabase"], 0, routes.Count, 0, "AddAllRoutes");
            try
            {
                int index = 0;
                foreach (var route in routes)
                {
                    // The index is incremented before reporting, so three routes report 1/3, 2/3
                    // and 3/3.
                    index++;
                    ProgressInfoManager.Current.Report(
                        $"{Loc.Instance["Db_Progress_AddingRouteToDatabase"]} {index}/{routes.Count}",
                        index,
                        progress);
                    // Awaiting an empty Background-priority callback yields to the dispatcher, so
                    // the progress update renders and a cancel click is processed before the next
                    // route is written.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background);

                    // Cancellation is checked after the report, so the route for the current index
                    // is skipped, while routes added earlier stay in the database.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        break;

                    _vm.GpxDatabase.AddRouteWithAction(route, action);
                }
            }
            finally
            {
                // Closing in finally keeps the progress display from staying open when adding a
                // route throws.
                await ProgressInfoManager.Current.CloseAsync(progress);
            }

            ShowDatabaseCategory(DatabaseCategory.Routes);
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "AddAllRoutesToDatabase");
        }
    }

    private void ShowDatabaseCategory(DatabaseCategory category)
    {
        var databaseVm = _vm?.DatabaseVm;
        if (databaseVm is null)
            return;

        // The category is set even on an inactive view, but only an active view is refreshed.
        databaseVm.SelectedCategory = category;
        if (databaseVm.IsActive)
            databaseVm.RefreshView();
    }

    private async void OnOpenDatabaseViewerClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync())
            return;
        try
        {
            DatabaseDialogs.ShowDatabaseViewer(this, _vm.Database);
        }
        catch (Exception ex) { await ShowDatabaseErrorAsync(ex, "OpenDatabaseViewer"); }
    }

    private async void OnExportDatabaseClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync())
            return;

        try
        {
            var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = Loc.Instance["Db_Text_SelectFolder"],
                AllowMultiple = false
            });

            // Only the first folder with a local path is used. A cancelled picker or a non-local
            // folder ends the command without a message.
            string? folder = folders.FirstOrDefault()?.TryGetLocalPath();
            if (string.IsNullOrEmpty(folder))
                return;

            var service = new DatabaseExportImportService(_vm.Database, _vm.GpxDatabase);
            var progress = new DatabaseDialogs.ManagerProgress();
            DatabaseExportSummary summary;

            try
            {
                // Export runs on a thread-pool thread to keep the window responsive. Progress is
                // closed whether it succeeds or throws, and an exception then reaches the outer
                // catch.
                summary = await Task.Run(() => service.ExportAll(folder, progress));
            }
            finally
            {
                await progress.CloseAsync();
            }

            await MessageBox.ShowAsync(
                this,
                DatabaseExportImportService.BuildExportSummaryText(summary),
                Loc.Instance["Db_Text_Info"],
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "ExportDatabase");
        }
    }

    private async void OnImportDatabaseClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync())
            return;

        try
        {
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Db_Text_SelectFolder"],
                AllowMultiple = true,
                FileTypeFilter =
                [
                    new("GPX / POIType / POICategory")
                    {
                        Patterns = ["*.gpx", "*.POIType", "*.POICategory"]
                    },
                    new("*")
                    {
                        Patterns = ["*"]
                    }
                ]
            });

            // Entries without a local path are dropped, and the null-forgiving select only narrows
            // the type.
            var paths = files
                .Select(f => f.TryGetLocalPath())
                .Where(p => !string.IsNullOrEmpty(p))
                .Select(p => p!)
                .ToList();

            if (paths.Count == 0)
                return;

            var service = new DatabaseExportImportService(_vm.Database, _vm.GpxDatabase);
            var progress = new DatabaseDialogs.ManagerProgress();
            DatabaseImportSummary summary;

            try
            {
                summary = await Task.Run(() => service.ImportAll(paths, progress));
            }
            finally
            {
                await progress.CloseAsync();
            }

            // The view is refreshed before the summary box appears, so imported data is already
            // visible behind it.
            _vm.DatabaseVm?.RefreshViewCore();

            await MessageBox.ShowAsync(
                this,
                DatabaseExportImportService.BuildImportSummaryText(summary),
                Loc.Instance["Db_Text_Info"],
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "ImportDatabase");
        }
    }

    /// <summary>
    /// The context only reaches the debug log, and the user sees just the exception message.
    /// </summary>
    private Task ShowDatabaseErrorAsync(Exception ex, string context)
    {
        DebugLog.Write($"{nameof(MainWindow)}.DatabasePanel.{context} failed: {ex}");
        return MessageBox.ShowAsync(
            this,
            ex.Message,
            Loc.Instance["Db_Text_Error"],
            MessageBoxIcon.Error);
    }

    private void WireEditorUndockHooks()
    {
        // The flag prevents duplicate subscriptions. It is set only once _vm exists, so an early
        // call can be repeated later.
        if (_editorUndockWired || _vm is null)
            return;

        _editorUndockWired = true;
        _vm.EditorAbdockenAngefordert += OeffneEditorFenster;
        _vm.AbgedocktenEditorSchliessenAngefordert += SchliesseEditorFenster;
    }

    private void OeffneEditorFenster()
    {
        if (_vm is null)
            return;

        try
        {
            // A repeated undock request brings the existing window to the front instead of
            // creating a second one.
            if (_editorWindow is not null)
            {
                _editorWindow.Activate();
                return;
            }

            var fenster = new EditorWindow(_vm);
            fenster.Closed += (_, _) =>
            {
                // Comparing against the captured window keeps a late Closed event from an older
                // window from clearing a newer one.
                if (_editorWindow == fenster)
                    _editorWindow = null;
            };
            _editorWindow = fenster;
            // If creating or showing the window throws, the catch resets both this flag and the
            // field.
            _vm.IsEditorUndocked = true;
            fenster.Show(this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(OeffneEditorFenster)} failed: {ex}");
            _editorWindow = null;
            _vm.IsEditorUndocked = false;
        }
    }

    private void SchliesseEditorFenster()
    {
        var fenster = _editorWindow;
        // With no window open, the view model is told directly, since no Closed event will come.
        if (fenster is null)
        {
            _vm?.AbgedocktesEditorFensterGeschlossen();
            return;
        }

        // Close is posted rather than called inline, so it runs after the current handler returns,
        // and the local copy still holds the window if the field changes meanwhile.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                fenster.Close();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"{nameof(SchliesseEditorFenster)} failed: {ex}");
            }
        });
    }

    private void WireExportAlleRoutenHooks() => _vm?.WireExportAlleRouten();

    private async void OnExportAllRoutesClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null)
            return;

        try
        {
            var alleRouten = _vm.RoutesList.Items.ToList();
            // At least one route needs two or more points, yet all routes are passed to the
            // dialog.
            if (!alleRouten.Any(r => r.Points.Count >= 2))
            {
                _vm.StatusText = Loc.Instance["Tr_Status_NothingToDo"];
                return;
            }

            var profiles = App.Services?.GetService<DorsaTia.Core.Export.ExportProfileStore>();
            var deviceDetection = App.Services?.GetService<IDeviceDetectionService>();
            var transfer = App.Services?.GetService<IDeviceFileTransfer>();
            var settings = App.Services?.GetService<ISettingsService>();
            // If any of the four services is missing, the command ends without feedback.
            if (profiles is null || deviceDetection is null || transfer is null || settings is null)
                return;

            var dialog = new ExportRouteWindow(
                new ExportRouteOptionsViewModel(profiles.Profiles, null),
                alleRouten,
                exportAll: true,
                settings,
                deviceDetection,
                transfer);

            await dialog.ShowDialog(this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(MainWindow)}.{nameof(OnExportAllRoutesClick)} failed: {ex}");
            await MessageBox.ShowAsync(
                this,
                Loc.Instance["Ex_ExportingTheRoutesFailed"],
                Loc.Instance["Mw_ExportRouteTitle"],
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The service is resolved on every access, and GetRequiredService throws when it isn't
    /// registered.
    /// </summary>
    private static ISettingsService Einstellungen =>
        App.Services.GetRequiredService<ISettingsService>();

    private void OnExportAllClick(object? sender, RoutedEventArgs e) => ShellExportAllAsync();
    private void OnImportAllClick(object? sender, RoutedEventArgs e) => ShellImportAllAsync();

    /// <summary>
    /// Gespeicherter Synchronisations-Ordner; leer solange noch keiner gewählt ist.
    /// </summary>
    private static string SynchronisationsOrdner =>
        Einstellungen.Get<string>("SynchronizeAllDirectory", "") ?? "";

    /// <summary>
    /// Returns an existing local folder, or null when the picker is cancelled or yields no usable
    /// path. Only a valid choice is stored.
    /// </summary>
    private async Task<string?> WaehleSynchronisationsOrdnerAsync(string titel)
    {
        var aktuell = SynchronisationsOrdner;

        var optionen = new FolderPickerOpenOptions
        {
            Title = titel,
            AllowMultiple = false
        };

        // Ordner vorbelegen, sofern er noch existiert
        if (!string.IsNullOrEmpty(aktuell) && Directory.Exists(aktuell))
            optionen.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(aktuell);

        var ordner = (await StorageProvider.OpenFolderPickerAsync(optionen)).FirstOrDefault();
        var gewaehlt = ordner?.TryGetLocalPath();
        if (string.IsNullOrEmpty(gewaehlt) || !Directory.Exists(gewaehlt))
            return null;

        var settings = Einstellungen;
        // The choice is saved at once so it survives a restart, and the view model is then
        // notified.
        settings.Set<string>("SynchronizeAllDirectory", gewaehlt);
        settings.Save();

        _vm?.MeldeSynchronisationsOrdner();
        return gewaehlt;
    }
}
