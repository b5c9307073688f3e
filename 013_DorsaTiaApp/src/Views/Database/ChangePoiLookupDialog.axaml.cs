using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

public partial class ChangePoiLookupDialog : Window
{
    private readonly ChangePoiLookupViewModel _vm;

    // Parameterless ctor required by Avalonia's XAML compiler.
    public ChangePoiLookupDialog() => InitializeComponent();

    public ChangePoiLookupDialog(ChangePoiLookupViewModel vm) : this()
    {
        // The converter caches per-path; a dialog opened after a rename (or a
        // restart) for a POI id that already has a cached bitmap must not show
        // the stale one. The dialog is one lookup session - start it fresh.
        PathToBitmapConverter.Invalidate();
        _vm = vm;
        DataContext = vm;
        // Closing is left to the view model; the dialog only hands it the window's Close.
        vm.CloseRequested = new Action(Close);
        vm.SetBusy = SetBusy;
    }

    /// <summary>
    /// The list is refreshed on every opening, so sources added since the dialog opened show up.
    /// </summary>
    private void OnSourceDropDownOpened(object? sender, EventArgs e) => _vm?.RefreshSourcesCommand.Execute(null);

    private void OnTargetDropDownOpened(object? sender, EventArgs e) => _vm?.RefreshTargetsCommand.Execute(null);

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close();

    private void SetBusy(bool busy)
    {
        // A new cursor is set on every call, whether busy is true or false.
        Cursor = new Cursor(busy ? StandardCursorType.Wait : StandardCursorType.Arrow);
    }
}

/// <summary>
/// Loads icon files referenced by the dialog's data (VIRB / records-library
/// marker PNGs) into Avalonia bitmaps, from avares:// resources or from disk,
/// so the UI never throws on a missing icon - it just shows nothing.
/// </summary>
public sealed class PathToBitmapConverter : IValueConverter
{
    public static readonly PathToBitmapConverter Instance = new();

    /// <summary>
    /// Keys ignore case, so paths differing only in letter case share one entry.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> Cache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Loads <paramref name="path"/> into a <see cref="Bitmap"/>. Same logic as the
    /// converter's <see cref="Convert"/> but callable directly. Caches per path;
    /// returns null for an unloadable path (logging load failures) so the
    /// caller can show nothing instead of a binding exception.
    /// </summary>
    public static Bitmap? Load(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        // Lookup, load and store all run under one lock, so two bindings asking for the same path
        // load it only once.
        lock (Cache)
        {
            // A path that failed to load is cached as null too, so a missing or broken icon is not
            // retried until Invalidate drops it.
            if (Cache.TryGetValue(path, out var cached)) return cached;
            Bitmap? bitmap = null;
            try
            {
                if (path.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
                {
                    using var stream = Avalonia.Platform.AssetLoader.Open(new Uri(path));
                    bitmap = new Bitmap(stream);
                }
                else if (File.Exists(path))
                {
                    using var stream = File.OpenRead(path);
                    bitmap = new Bitmap(stream);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"PathToBitmapConverter.Load({path}) failed: {ex.Message}");
            }
            // Reached on success, on a missing file and after a logged failure alike; only the
            // first load of a path ever touches disk.
            Cache[path] = bitmap;
            return bitmap;
        }
    }

    /// <summary>
    /// Drops the cached bitmap for one path (or, with no argument, every cache
    /// entry), so an icon file that was overwritten on disk is loaded afresh.
    /// </summary>
    public static void Invalidate(string? path = null)
    {
        lock (Cache)
        {
            if (path == null)
                Cache.Clear();
            else
                Cache.Remove(path);
        }
    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Anything that is not a string, including null, yields null and shows no image.
        return Load(value as string);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
