/*
 * Lets the user open, change or reset the folder that holds offline map packs. The change and
 * reset handlers check the same things first: a Settings view model, an owning window, the
 * platform and settings services, and no running offline download. Each then resolves the current
 * base folder from the stored setting and passes it to ChangeMapsFolderAsync. That method either
 * leaves a shared flat layout by rewriting settings only, or validates the target, moves the packs
 * on a background thread with progress and cancellation, and stores the new folder. In both cases
 * it then restarts the app.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views;

/// <summary>
/// Abschnitt "Karten-Ordner" (Optionen → Karten): nur Ordner öffnen, ändern und
/// auf den Standard zurücksetzen.
/// </summary>
public partial class OfflineFolderSection : UserControl
{
    /// <summary>
    /// The view model that supplies the current folder path and persists a new one; every handler
    /// returns without doing anything while it is null.
    /// </summary>
    public static readonly StyledProperty<SettingsViewModel?> SettingsProperty =
        AvaloniaProperty.Register<OfflineFolderSection, SettingsViewModel?>(nameof(Settings));

    public SettingsViewModel? Settings
    {
        get => GetValue(SettingsProperty);
        set => SetValue(SettingsProperty, value);
    }

    public static readonly StyledProperty<bool> ShowLabelsProperty =
        AvaloniaProperty.Register<OfflineFolderSection, bool>(nameof(ShowLabels), defaultValue: true);

    public bool ShowLabels
    {
        get => GetValue(ShowLabelsProperty);
        set => SetValue(ShowLabelsProperty, value);
    }

    public OfflineFolderSection()
    {
        InitializeComponent();
    }

    private static string Tr(string key) => Loc.Instance[key];

    private void OnOpenOfflineMapsFolderClick(object? sender, RoutedEventArgs e)
        => OpenOfflineMapsFolder();

    /// <summary>
    /// Öffnet den Offline-Karten-Ordner im Dateimanager (Explorer/Finder).
    /// </summary>
    public void OpenOfflineMapsFolder()
    {
        var vm = Settings;
        if (vm is null) return;
        var path = vm.OfflineMapsFolderPath;
        if (string.IsNullOrEmpty(path)) return;
        try
        {
            // Creating the folder first gives the file manager an existing path to open even
            // before any pack has been downloaded; it does nothing if the folder already exists.
            Directory.CreateDirectory(path);
            // A directory path is passed to OpenFile; a missing service container or platform
            // service silently skips the call.
            App.Services?.GetService<IPlatformService>()?.OpenFile(path);
        }
        catch { /* ohne UI-Kontext / kein Dateimanager – nichts tun */ }
    }

    private async void OnChangeOfflineMapsFolderClick(object? sender, RoutedEventArgs e)
    {
        var vm = Settings;
        if (vm is null) return;
        var owner = this.FindAncestorOfType<Window>();
        if (owner is null) return;
        var platform = App.Services?.GetService<IPlatformService>();
        var settings = App.Services?.GetService<ISettingsService>();
        if (platform is null || settings is null) return;

        var offlineDl = App.Services?.GetService<OfflineDownloadService>();
        // A change is refused while the download service reports busy; a missing service fails the
        // property pattern and counts as not busy.
        if (offlineDl is { IsBusy: true })
        {
            await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_BusyDownload"), "", MessageBoxIcon.Warning);
            return;
        }

        var appData = platform.GetAppDataFolder();
        // The stored setting may be empty, so null is turned into an empty string before
        // ResolveBase combines it with the app-data folder into the current base.
        var oldBase = OfflineMapsFolder.ResolveBase(settings.Get<string>("OfflineMapsFolder", "") ?? "", appData);
        IStorageFolder? start = null;
        // The picker starts in the current folder only if that folder exists on disk; otherwise
        // start stays null and the picker chooses its own location.
        if (Directory.Exists(oldBase))
            start = await owner.StorageProvider.TryGetFolderFromPathAsync(oldBase);

        var folders = await owner.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Tr("OfflineMapsFolder_PickTitle"),
            AllowMultiple = false,
            SuggestedStartLocation = start
        });
        // A cancelled picker, or a folder without a local file-system path, yields null and ends
        // the handler.
        var newFolder = folders.FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(newFolder)) return;

        await ChangeMapsFolderAsync(vm, owner, settings, oldBase, newFolder!, isReset: false);
    }

    private async void OnResetOfflineMapsFolderClick(object? sender, RoutedEventArgs e)
    {
        var vm = Settings;
        if (vm is null) return;
        var owner = this.FindAncestorOfType<Window>();
        if (owner is null) return;
        var platform = App.Services?.GetService<IPlatformService>();
        var settings = App.Services?.GetService<ISettingsService>();
        if (platform is null || settings is null) return;

        var offlineDl = App.Services?.GetService<OfflineDownloadService>();
        if (offlineDl is { IsBusy: true })
        {
            await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_BusyDownload"), "", MessageBoxIcon.Warning);
            return;
        }

        var appData = platform.GetAppDataFolder();
        var oldBase = OfflineMapsFolder.ResolveBase(settings.Get<string>("OfflineMapsFolder", "") ?? "", appData);
        // A reset targets the app-data folder itself, so if the current base already equals it,
        // compared case-insensitively, there is nothing to move.
        if (string.Equals(oldBase, appData, StringComparison.OrdinalIgnoreCase))
        {
            await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_SameFolder"), "", MessageBoxIcon.Information);
            return;
        }

        await ChangeMapsFolderAsync(vm, owner, settings, oldBase, appData, isReset: true);
    }

    /// <summary>
    /// Gemeinsamer Rumpf von Ordnerwahl/Zurücksetzen: prüft das Ziel, verschiebt
    /// die vorhandenen Pakete in den neuen Ordner, speichert ihn und startet neu.
    /// </summary>
    private async Task ChangeMapsFolderAsync(SettingsViewModel vm, Window owner, ISettingsService settings,
        string oldBase, string newFolder, bool isReset)
    {
        var services = App.Services;
        // The app-data folder is fetched again here and falls back to an empty string when a
        // service is missing.
        var appData = services?.GetService<IPlatformService>()?.GetAppDataFolder() ?? "";

        var own = SharedOfflineData.ResolveOwn(settings, appData);
        if (own.Flat)
        {
            // Bisher die gemeinsame Hülle: nur die eigene Bestimmung zurücksetzen,
            // der geteilte Kern und die Pakete anderer Produkte bleiben liegen.
            // Keine automatische Migration: die Pakete bleiben im gemeinsamen Ordner.
            if (OfflineMapsFolder.ValidateChange(oldBase, newFolder) == OfflineMapsFolder.ChangeValidation.SameFolder)
            {
                await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_SameFolder"), "", MessageBoxIcon.Information);
                return;
            }
            var gemeinsam = string.Format(Tr("OfflineMapsFolder_LeaveShared"),
                "DorsaTia", oldBase, newFolder);
            if (!await MessageBox.ConfirmAsync(owner, gemeinsam, null, MessageBoxIcon.Warning)) return;
            // The layout setting is cleared before the folder is persisted, and a reset stores an
            // empty string instead of the app-data path.
            settings.Set("OfflineMapsLayout", "");
            vm.PersistOfflineMapsFolder(isReset ? "" : newFolder);
            DebugLog.Write($"[OfflineMap] Gemeinsamen Ordner '{oldBase}' verlassen → '{newFolder}'");
            await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_RestartNow"), "", MessageBoxIcon.Information);
            Neustart.Anwendung("Offline-Kartenordner");
            return;
        }

        // SameFolder and Recursion each explain themselves in a dialog, EmptyPath returns
        // silently, and any other result continues to the move.
        switch (OfflineMapsFolder.ValidateChange(oldBase, newFolder))
        {
            case OfflineMapsFolder.ChangeValidation.SameFolder:
                await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_SameFolder"), "", MessageBoxIcon.Information);
                return;
            case OfflineMapsFolder.ChangeValidation.Recursion:
                await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_Recursion"), "", MessageBoxIcon.Warning);
                return;
            case OfflineMapsFolder.ChangeValidation.EmptyPath:
                return;
            default: break;
        }
        // Packs are only moved into a folder for which TargetHasExistingPacks reports none, so
        // existing packs in the target are left untouched.
        if (OfflineMapsFolder.TargetHasExistingPacks(newFolder))
        {
            await MessageBox.ShowAsync(owner, string.Format(Tr("OfflineMapsFolder_TargetNotEmpty"), newFolder),
                "", MessageBoxIcon.Warning);
            return;
        }

        // The move is planned before the confirmation so that the dialog can show the target path
        // and the formatted total size.
        var plan = OfflineMapsFolder.PlanMove(oldBase, newFolder);
        var sizeText = OfflineMapsViewModel.FormatSize(plan.TotalBytes);
        var confirmKey = isReset ? "OfflineMapsFolder_ResetConfirm" : "OfflineMapsFolder_ChangeConfirm";
        var confirm = string.Format(Tr(confirmKey), newFolder, sizeText);
        if (!await MessageBox.ConfirmAsync(owner, confirm, null, MessageBoxIcon.Warning)) return;

        var pm = ProgressInfoManager.Current;

        using var cts = new CancellationTokenSource();
        // Progress invokes this callback on the context that created it, here the UI thread. A
        // cancel request in the progress window is therefore noticed only at the next report from
        // MovePacks, which then receives it through the token.
        var progress = new Progress<(long done, long total)>(t =>
        {
            if (pm.IsCancellationRequested) cts.Cancel();
            // For example, 750 of 1000 bytes gives 75000 / 1000 = 75. The result is clamped to
            // 0–100, and a total of zero reports 100, so an empty move shows as complete.
            var pct = t.total > 0 ? (int)Math.Clamp(100L * t.done / t.total, 0, 100) : 100;
            pm.Report(string.Format(Tr("OfflineMapsFolder_MovingPercent"), pct), pct, 100, "OfflineMapsFolderMove");
        });
        var ok = false;
        var canceled = false;
        string? error = null;
        // The dialog is opened, reported to and closed under the same key, OfflineMapsFolderMove.
        pm.Open(Tr("OfflineMapsFolder_Moving"), 0, 100, 0, "OfflineMapsFolderMove");
        try
        {
            // The move runs on the thread pool so the UI stays responsive, and the await resumes
            // on the UI thread for the dialogs that follow.
            await System.Threading.Tasks.Task.Run(
                () => OfflineMapsFolder.MovePacks(oldBase, newFolder, progress, cts.Token));
            ok = true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is kept apart from other failures so it gets an information message
            // instead of an error.
            canceled = true;
            DebugLog.Write("[OfflineMap] Karten-Ordnerwechsel vom Nutzer abgebrochen.");
        }
        catch (Exception ex)
        {
            // Only the message is shown to the user; the full exception goes to the debug log.
            error = ex.Message;
            DebugLog.Write($"[OfflineMap] Karten-Ordnerwechsel fehlgeschlagen: {ex}");
        }
        finally { pm.Close("OfflineMapsFolderMove"); }

        // These result dialogs appear only after finally has closed the progress window.
        if (canceled)
        {
            await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_MoveCanceled"), "", MessageBoxIcon.Information);
            return;
        }
        if (!ok)
        {
            await MessageBox.ShowAsync(owner,
                string.Format(Tr("OfflineMapsFolder_MoveError"), error ?? ""), "", MessageBoxIcon.Error);
            return;
        }
        // The folder is persisted only after MovePacks has completed without an exception, so a
        // failed or cancelled move keeps the old setting.
        vm.PersistOfflineMapsFolder(isReset ? "" : newFolder);
        await MessageBox.ShowAsync(owner, Tr("OfflineMapsFolder_RestartNow"), "", MessageBoxIcon.Information);
        Neustart.Anwendung("Offline-Kartenordner");
    }
}
