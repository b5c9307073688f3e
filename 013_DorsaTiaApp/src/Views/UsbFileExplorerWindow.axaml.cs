using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Diagnostics;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Lists and manages the files directly inside a folder on a detected device (or memory card) — lets a file
/// be viewed, imported or deleted, and lets the whole folder be cleared.
/// </summary>
public partial class UsbFileExplorerWindow : Window
{
    private readonly DetectedDevice _device;
    private readonly string _folder;
    private readonly ObservableCollection<UsbFileRow> _files = [];

    /// <summary>True when this window browses a memory card rather than the device itself.</summary>
    public bool IsMemoryCardExplorer { get; }

    /// <summary>
    /// Parameterless form for the designer and XAML loader; it points at an empty folder, so the
    /// list stays empty.
    /// </summary>
    public UsbFileExplorerWindow()
        : this(new DetectedDevice("", "", "", null, "GenericGpx"), "", false)
    {
    }

    /// <summary>
    /// Re-fit to the owner's screen once the platform knows the actual DPI — the constructor runs before the window
    /// is shown, so the 880×900 px default could overflow a small or scaled screen. This shrinks only when the area
    /// can't take the current size (never grows), and keeps the window centered on the owner.
    /// </summary>
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        var scale = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (scale is null)
            return;

        var uiScale = scale.Scaling <= 0 ? 1.0 : scale.Scaling;
        // Working area is in physical pixels; dividing by the scaling turns it into the
        // device-independent units Width uses. Example: 1920 px at scaling 1.5 gives 1280, times
        // 0.95 gives 1216. MinWidth still wins when that is smaller.
        var usableWidth = Math.Max(MinWidth, Math.Min(Width, scale.WorkingArea.Width / uiScale * 0.95));
        var usableHeight = Math.Max(MinHeight, Math.Min(Height, scale.WorkingArea.Height / uiScale * 0.95));
        // Equals on doubles is deliberate: nothing was clamped, so the platform's CenterOwner
        // placement is left alone.
        if (usableWidth.Equals(Width) && usableHeight.Equals(Height))
            return;

        Width = usableWidth;
        Height = usableHeight;
        // Position is in physical pixels, so the half-difference in units is multiplied back by
        // the scaling. A window wider than its owner gets a negative offset and overhangs on both
        // sides.
        if (Owner is Window owner)
            Position = new PixelPoint(
                owner.Position.X + (int)((owner.Bounds.Width - usableWidth) * uiScale / 2),
                owner.Position.Y + (int)((owner.Bounds.Height - usableHeight) * uiScale / 2));
    }

    public UsbFileExplorerWindow(DetectedDevice device, string folder, bool isMemoryCard = false)
    {
        IsMemoryCardExplorer = isMemoryCard;
        InitializeComponent();
        TitleText.Text = Loc.Instance[isMemoryCard ? "Usb_TitleMemoryCard" : "Usb_Title"];
        SubtitleText.Text = Loc.Instance["Usb_SubtitleAll"];
        _device = device;
        _folder = folder;
        FilesList.ItemsSource = _files;
        // Fire-and-forget: ReadFiles catches its own errors, so the discarded task does not fault
        // for I/O failures.
        _ = RefreshAsync();
    }

    private bool IsMtp => _device.Kind == "Mtp";

    /// <summary>
    /// Connects to the MTP device, runs the action, and disconnects. Errors are swallowed — the
    /// list just stays empty when the device has gone away.
    /// </summary>
    private void WithDevice(Action<MediaDevices.MediaDevice> action)
    {
        if (!OperatingSystem.IsWindows())
            return;
        MediaDevices.MediaDevice? device = null;
        try
        {
            // For MTP rows the RootPath holds the device id, not a filesystem path; no match means
            // the device is unplugged and the action never runs.
            device = MediaDevices.MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == _device.RootPath);
            if (device is null)
                return;
            device.Connect();
            action(device);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"UsbFileExplorer failed: {ex.Message}", "Error");
        }
        finally
        {
            // Runs even when Connect threw, so a half-open connection is released; a failure here
            // must not mask the original one, which was already logged.
            try { device?.Disconnect(); }
            catch
            {
                // best effort — the device may already be gone
            }
        }
    }

    /// <summary>
    /// Reads every file directly inside <see cref="_folder"/>, sorted case-insensitively.
    /// </summary>
    private List<string> ReadFiles()
    {
        var result = new List<string>();
        if (IsMtp)
        {
            // WithDevice swallows errors, so an unreachable device yields an empty list rather
            // than an exception in RefreshAsync.
            WithDevice(device =>
            {
                if (!device.DirectoryExists(_folder))
                    return;
                result.AddRange(device.GetFiles(_folder).OrderBy(p => p, StringComparer.OrdinalIgnoreCase));
            });
            return result;
        }

        try
        {
            if (Directory.Exists(_folder))
                result.AddRange(Directory.EnumerateFiles(_folder).OrderBy(p => p, StringComparer.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"UsbFileExplorer read failed: {ex.Message}", "Error");
        }
        return result;
    }

    /// <summary>Downloads <paramref name="row"/> to a unique path in the user temp directory so the caller can open it in the editor.</summary>
    private string? CopyToLocal(UsbFileRow row)
    {
        // The unique name is taken before the download, and CreateNew or overwrite:false make a
        // collision fail instead of replacing a file another viewer may still have open.
        var target = FileHelper.GetUniqueFilename(Path.Combine(Path.GetTempPath(), row.Name));
        try
        {
            if (IsMtp)
            {
                var ok = false;
                WithDevice(device =>
                {
                    using var fs = new FileStream(target, FileMode.CreateNew, FileAccess.Write);
                    device.DownloadFile(row.FullName, fs);
                    // Set only after DownloadFile returns; WithDevice hides exceptions, so this
                    // flag is the sole way to tell a failed MTP download from a successful one.
                    ok = true;
                });
                return ok ? target : null;
            }
            // Non-MTP files are copied to the temp directory too, so both kinds open from the same place.
            File.Copy(row.FullName, target, overwrite: false);
            return target;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"UsbFileExplorer copy failed: {ex.Message}", "Error");
            return null;
        }
    }

    private void DeleteOnDevice(UsbFileRow row)
    {
        if (IsMtp)
        {
            WithDevice(device =>
            {
                // The existence check avoids an exception when the file was removed since the list
                // was read; the result is not reported back.
                if (device.FileExists(row.FullName))
                    device.DeleteFile(row.FullName);
            });
            return;
        }
        try
        {
            File.Delete(row.FullName);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"UsbFileExplorer delete failed: {ex.Message}", "Error");
        }
    }

    /// <summary>Re-reads the list off the UI thread and marshals the result back to bind in one go.</summary>
    private async Task RefreshAsync()
    {
        // Only the read runs off the UI thread; the awaited continuation returns to it, so the
        // ObservableCollection is changed on the UI thread only.
        var paths = await Task.Run(ReadFiles);
        _files.Clear();
        foreach (var p in paths)
            _files.Add(new UsbFileRow(p));
        UpdateToolbar();
    }

    /// <summary>Delete All is meaningless on an empty list — Refresh stays enabled so a still-connecting device can be picked up.</summary>
    private void UpdateToolbar()
    {
        DeleteAllButton.IsEnabled = _files.Count > 0;
    }

    private async void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        await RefreshAsync();
    }

    /// <summary>Downloads the file then opens it in the text viewer without importing, so the user can look at it first.</summary>
    private async void OnViewFileClick(object? sender, RoutedEventArgs e)
    {
        if (RowOf(sender) is not { } row)
            return;
        // Device I/O can block for seconds on MTP, so it stays off the UI thread.
        var path = await Task.Run(() => CopyToLocal(row));
        if (path is null)
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Dev_SourceFileNotFound"], TitleText.Text ?? "", DorsaTia.App.Helpers.MessageBoxIcon.Error);
            return;
        }
        try
        {
            App.Services?.GetService<IPlatformService>()?.OpenTextFile(path);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"OpenTextFile failed: {ex.Message}", "Error");
        }
    }

    /// <summary>Downloads the file and hands it to the main window's file-open pipeline. Keeps the original name (unique-fied against collisions) so the user sees the same label they saw on the device.</summary>
    private async void OnImportFileClick(object? sender, RoutedEventArgs e)
    {
        if (RowOf(sender) is not { } row)
            return;
        // Checked before copying so no temp file is left behind when there is no main window to
        // import into.
        var vm = MainViewModel();
        if (vm is null)
            return;
        var path = await Task.Run(() => CopyToLocal(row));
        if (path is null)
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Dev_SourceFileNotFound"], TitleText.Text ?? "", DorsaTia.App.Helpers.MessageBoxIcon.Error);
            return;
        }
        try
        {
            vm.LoadGpxFromFile(path);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"UsbFileExplorer import failed: {ex.Message}", "Error");
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, string.Format(Loc.Instance["UsbImport_Failed"], ex.Message), TitleText.Text ?? "", DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
    }

    private async void OnDeleteFileClick(object? sender, RoutedEventArgs e)
    {
        if (RowOf(sender) is not { } row)
            return;
        await Task.Run(() => DeleteOnDevice(row));
        // The row is removed even if the delete failed silently; a Refresh shows what is really
        // still on the device.
        _files.Remove(row);
        UpdateToolbar();
    }

    private async void OnDeleteAllClick(object? sender, RoutedEventArgs e)
    {
        // The button is disabled on an empty list, but this guards a click racing a refresh.
        if (_files.Count == 0)
            return;
        if (!await DorsaTia.App.Helpers.MessageBox.ConfirmAsync(this, Loc.Instance["Usb_ConfirmDeleteAll"], Loc.Instance["Common_Caution"], DorsaTia.App.Helpers.MessageBoxIcon.Warning))
            return;
        // Snapshot taken because the rows are read on a worker thread while the UI thread may
        // still change the collection.
        var rows = _files.ToList();
        await Task.Run(() => { foreach (var row in rows) DeleteOnDevice(row); });
        // Re-read instead of clearing, so files whose delete failed stay visible.
        await RefreshAsync();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private static UsbFileRow? RowOf(object? sender) => (sender as Control)?.DataContext as UsbFileRow;

    /// <summary>The MainWindowViewModel of the app's main window — used to forward an import through the existing file-open pipeline.</summary>
    private static MainWindowViewModel? MainViewModel()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime
            && lifetime.MainWindow?.DataContext is MainWindowViewModel vm)
            return vm;
        return null;
    }
}
