/*
 * Represents one extra map package: it reports whether the package is installed, downloads it
 * through the catalog with progress text, deletes its folder after confirmation, and exposes three
 * road quality tier switches stored in application settings. A download or a delete ends in
 * RefreshState, so bindings re-read every property that depends on the installed state. The
 * owner's changed callback runs when the installed layers or the tier choice change. The busy flag
 * gates the commands: Download needs the pack idle and not installed, and Cancel needs it busy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Offline;
using DorsaTia.Properties;
using CommandHandler = DorsaTia.Commands.CommandHandler;

namespace DorsaTia.ViewModels;

/// <summary>
/// An extra package installed next to the base maps in the Display section:
/// one button to download, with cancel/delete.
/// </summary>
public class OfflineExtraItemViewModel : ViewModelBase
{
    private readonly DisplayMapCatalog catalog;
    private readonly Action changed;
    /// <summary>
    /// When given, this check replaces the catalog's installed verdict everywhere IsInstalled is
    /// read, including SizeText, CanDownload and the Delete command's can-execute.
    /// </summary>
    private readonly Func<bool>? isInstalledOverride;

    public OfflineExtraItemViewModel(string id, string name, string hint, DisplayMapCatalog catalog, Action changed, bool hasTiers = false, Func<bool>? isInstalledOverride = null)
    {
        Id = id;
        Name = name;
        Hint = hint;
        this.catalog = catalog;
        this.changed = changed;
        HasTiers = hasTiers;
        this.isInstalledOverride = isInstalledOverride;
    }

    public string Id { get; }

    public string Name { get; }

    public string Hint { get; }

    /// <summary>True for the pack whose road quality tiers are shown under it.</summary>
    public bool HasTiers { get; }

    /// <summary>
    /// Computed on every read with no cache, so bindings pick up a change only when RefreshState
    /// raises a notification for it.
    /// </summary>
    public bool IsInstalled => isInstalledOverride != null ? isInstalledOverride() : catalog.IsInstalled(Id);

    public bool IsNotInstalled => !IsInstalled;

    /// <summary>Compact on-disk size of the installed pack (Installed · X MB).</summary>
    public string SizeText => !IsInstalled
        ? Resources.OfflineMaps_NotInstalled
        : catalog.InstalledSizeBytes(Id) is { } size and > 0
            ? Resources.OfflineMaps_Installed + " · " + OfflineMapItemViewModel.FormatSize(size)
            : Resources.OfflineMaps_Installed;

    /// <summary>True while a download is under way.</summary>
    private bool isBusy;

    /// <summary>
    /// Raising CanDownload here keeps the Download button in step with the busy flag.
    /// </summary>
    public bool IsBusy
    {
        get => isBusy;
        private set
        {
            SetProperty(ref isBusy, value);
            OnPropertyChanged(nameof(CanDownload));
        }
    }

    public bool CanDownload => !IsBusy && !IsInstalled;

    private double progressPercent;

    public double ProgressPercent
    {
        get => progressPercent;
        private set => SetProperty(ref progressPercent, value);
    }

    private string statusText = string.Empty;

    public string StatusText
    {
        get => statusText;
        private set
        {
            SetProperty(ref statusText, value);
            OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrEmpty(StatusText);

    private CancellationTokenSource? cancellation;
    private ICommand? downloadCommand;
    private ICommand? cancelCommand;
    private ICommand? deleteCommand;

    /// <summary>
    /// Created once; its can-execute reads CanDownload, and ExecuteDownload checks IsBusy again, so
    /// a second click during a running download does nothing.
    /// </summary>
    public ICommand DownloadCommand => downloadCommand ??= new CommandHandler(() => ExecuteDownload(), () => CanDownload);

    private async void ExecuteDownload()
    {
        if (IsBusy) return;
        // Each run gets a new token source, so Cancel always targets the current run.
        cancellation = new CancellationTokenSource();
        IsBusy = true;
        ProgressPercent = 0;
        StatusText = Resources.OfflineMaps_Starting;

        bool installedSomething = false;
        try
        {
            // The pack is installed through the same machinery as a base region; synthesise a region
            // descriptor in case the catalog listing has not been refreshed in this session.
            var region = catalog.Catalog.FirstOrDefault(r => r.Id == Id)
                         ?? new DisplayMapRegion(Id, Name, DisplayMapCatalog.ExtraPackageUrl(catalog.BaseUrl, Id), 0, null, null);

            // Progress<T> captures the current synchronization context, so these callbacks run on
            // the UI thread. For example, 5 MB received of 20 MB gives 25 percent and "5 MB / 20
            // MB". When the total is not positive, only the received size is shown and the
            // percentage is left as it was.
            var progress = new Progress<(long Received, long Total)>(p =>
            {
                if (p.Total > 0)
                {
                    ProgressPercent = 100.0 * p.Received / p.Total;
                    StatusText = $"{OfflineMapItemViewModel.FormatSize(p.Received)} / {OfflineMapItemViewModel.FormatSize(p.Total)}";
                }
                else
                {
                    StatusText = OfflineMapItemViewModel.FormatSize(p.Received);
                }
            });

            // ConfigureAwait(true) resumes on the UI context for the setters below. The returned
            // flag says whether anything was installed. The token is checked afterwards because a
            // download can end on cancellation without throwing.
            installedSomething = await catalog.DownloadAsync(region, progress, cancellation.Token).ConfigureAwait(true);
            StatusText = cancellation.IsCancellationRequested ? Resources.OfflineMaps_Cancelled : string.Empty;
        }
        catch (OperationCanceledException)
        {
            StatusText = Resources.OfflineMaps_Cancelled;
        }
        catch (Exception e)
        {
            Trace.WriteLine($"OfflineExtraItemViewModel.ExecuteDownload failed: {e}", "Error");
            StatusText = Resources.OfflineMaps_DownloadFailed;
        }
        finally
        {
            // Runs after success, cancellation or failure, so the busy flag is always cleared and
            // the installed-dependent properties are raised again.
            IsBusy = false;
            RefreshState();

            // A freshly installed pack changes the map layers, so let the owner refresh them.
            if (installedSomething) changed?.Invoke();
        }
    }

    /// <summary>
    /// Any exception from Cancel is swallowed, and the command is enabled only while a download
    /// runs.
    /// </summary>
    public ICommand CancelCommand => cancelCommand ??= new CommandHandler(() =>
    {
        try
        {
            cancellation?.Cancel();
        }
        catch { }
    }, () => IsBusy);

    public ICommand DeleteCommand => deleteCommand ??= new CommandHandler(() => ExecuteDelete(), () => IsInstalled);

    private void ExecuteDelete()
    {
        try
        {
            // Anything but Yes leaves the files and the state unchanged.
            if (MessageBoxEx.Show(string.Format(Resources.OfflineMaps_ConfirmDelete, Name),
                    Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // Let the owner rebuild the layers before the files are removed.
            changed?.Invoke();

            // The package folder is named by Id under the offline maps folder. A missing folder is
            // skipped, and the recursive delete removes its whole contents.
            var folder = Path.Combine(PathHelper.GetOfflineMapsFolder(), Id);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            RefreshState();
            // The second call lets the owner rebuild the layers now that the package reads as
            // absent.
            changed?.Invoke();
        }
        catch (Exception e)
        {
            // On failure the error is logged and shown, and neither RefreshState nor the second
            // callback runs.
            Trace.WriteLine($"OfflineExtraItemViewModel.ExecuteDelete failed: {e}", "Error");
            MessageBoxEx.Show(e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>The three road quality tiers, in ascending detail; only meaningful on a pack with <see cref="HasTiers"/>.</summary>
    public bool Tier1Enabled
    {
        // Backed by the shared application settings, so every instance and CurrentTiers see the
        // same value. Each setter requests a save, raises its own change and then calls the owner.
        get => Settings.Default.IsCurvyTier1Enabled;
        set
        {
            Settings.Default.IsCurvyTier1Enabled = value;
            SettingsSaver.RequestSave();
            OnPropertyChanged();
            changed?.Invoke();
        }
    }

    public bool Tier2Enabled
    {
        get => Settings.Default.IsCurvyTier2Enabled;
        set
        {
            Settings.Default.IsCurvyTier2Enabled = value;
            SettingsSaver.RequestSave();
            OnPropertyChanged();
            changed?.Invoke();
        }
    }

    public bool Tier3Enabled
    {
        get => Settings.Default.IsCurvyTier3Enabled;
        set
        {
            Settings.Default.IsCurvyTier3Enabled = value;
            SettingsSaver.RequestSave();
            OnPropertyChanged();
            changed?.Invoke();
        }
    }

    /// <summary>
    /// The tier selection currently stored in the settings, for callers that have no
    /// reference to an instance of this view model.
    /// </summary>
    public static CurvyTierSelection CurrentTiers => new(
        Settings.Default.IsCurvyTier1Enabled,
        Settings.Default.IsCurvyTier2Enabled,
        Settings.Default.IsCurvyTier3Enabled);

    /// <summary>
    /// Only raises notifications: the getters recompute on read, so this makes bindings fetch fresh
    /// values after a download or delete.
    /// </summary>
    public void RefreshState()
    {
        OnPropertyChanged(nameof(IsInstalled));
        OnPropertyChanged(nameof(IsNotInstalled));
        OnPropertyChanged(nameof(CanDownload));
        OnPropertyChanged(nameof(SizeText));
    }
}
