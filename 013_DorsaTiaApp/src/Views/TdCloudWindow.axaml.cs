/*
 * Runs the cloud management window and links its view model to the main window. The second
 * constructor gives the view model view-side delegates, so it can ask for confirmations, dialogs,
 * clipboard access and map bounds, and can load, preview or import downloaded GPX text. For
 * loading and importing, the GPX text is written to a temp file under a sanitized name and passed
 * on by path. For previews, it is parsed in memory and handed to the main window. The window can
 * also be dragged from non-interactive areas and switched to full screen, with IsFullScreen kept
 * in step with WindowState.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using Diag = System.Diagnostics.Trace;

namespace DorsaTia.App.Views;

/// <summary>
/// Kartenansicht + Suche/Verwaltung der öffentlichen TD-Cloud im gemeinsamen Stil der Anwendung
/// (Fenster mit eigener Titelleiste und Vollbild-Unterstuetzung).
/// </summary>
public partial class TdCloudWindow : Window, IWindowPersistance
{
    private readonly TdCloudViewModel _vm;
    /// <summary>
    /// Null when the parameterless constructor is used alone, so every use below checks it first.
    /// </summary>
    private readonly MainWindowViewModel? _main;

    public string PersistanceName => "OnlineManagementView";

    #region FullScreen

    public static readonly StyledProperty<bool> IsFullScreenProperty =
        AvaloniaProperty.Register<TdCloudWindow, bool>(nameof(IsFullScreen));

    public bool IsFullScreen
    {
        get => GetValue(IsFullScreenProperty);
        set => SetValue(IsFullScreenProperty, value);
    }

    #endregion

    public TdCloudWindow()
    {
        InitializeComponent();

        // Ort/Groesse fuer dieses Fenster merken und beim naechsten Oeffnen wiederherstellen.
        WindowPositionManager.Current.Attach(this);

        // F11 toggles full screen through the same path as the buttons.
        KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.F11), Command = new CommunityToolkit.Mvvm.Input.RelayCommand(ToggleFullScreen) });
        // Keeps IsFullScreen in step when WindowState changes by any route, not only through
        // SetFullScreen.
        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty)
            {
                IsFullScreen = WindowState == WindowState.FullScreen;
            }
        };
    }

    /// <summary>
    /// Chains to this(), so InitializeComponent, position restore and the F11 binding run before
    /// the delegates are wired.
    /// </summary>
    public TdCloudWindow(TdCloudViewModel vm, MainWindowViewModel main)
        : this()
    {
        _vm = vm;
        _main = main;
        DataContext = vm;

        // ViewModel -> View-Brueckenstellen
        vm.LoadGpxRequested = LoadDownloadedGpxAsync;
        vm.PreviewGpxRequested = PreviewDownloadedGpxAsync;
        vm.ConfirmDeleteRequested = ConfirmDeleteAsync;
        vm.ConfirmDeleteAllRequested = ConfirmDeleteAllAsync;
        vm.EditMetadataRequested = EditMetadataAsync;
        vm.ShowInfoRequested = ShowInfoAsync;
        vm.CopyToClipboardRequested = CopyToClipboardAsync;
        vm.GetMapBounds = GetMapBounds;
        // The import delegate is only assigned if a database exists at construction time;
        // otherwise the view model's delegate is left unchanged.
        if (main.GpxDatabase != null)
        {
            vm.ImportGpxIntoDatabaseRequested = ImportGpxIntoDatabaseAsync;
        }

        // Loading starts on Opened rather than in the constructor, so the window exists before
        // InitializeAsync runs.
        Opened += async (_, _) => await vm.InitializeAsync();
    }

    /// <summary>
    /// Fuegt eine heruntergeladene/exportierte GPX-Datei in die (geladene) GPX-Datenbank ein.
    /// </summary>
    private Task<(int Kind, int Anzahl)> ImportGpxIntoDatabaseAsync(string gpx, string filename, bool isTrack)
    {
        var db = _main?.GpxDatabase;
        // Without a loaded database, nothing is imported and (0, 0) is reported.
        if (db == null)
        {
            return Task.FromResult((0, 0));
        }

        var tempFile = Path.Combine(Path.GetTempPath(), SichererTempDateiname(filename));
        File.WriteAllText(tempFile, gpx);
        // Imports either tracks or routes, never both. The first tuple value is the count for the
        // requested kind. The work is synchronous, so write or import errors are thrown straight
        // to the caller instead of through the returned task.
        var (tourCount, routeCount, anzahl) = db.AddGpxFile(tempFile, importTracks: isTrack, importRoutes: !isTrack);
        return Task.FromResult((isTrack ? tourCount : routeCount, anzahl));
    }

    private async Task LoadDownloadedGpxAsync(string gpx, string filename)
    {
        try
        {
            // So uebergeben wie im Rest der Anwendung (GPX-Datei auf die Festplatte, dann
            // MainWindowViewModel.LoadGpxFromFile).
            var tempFile = Path.Combine(Path.GetTempPath(), SichererTempDateiname(filename));
            // ConfigureAwait(true) resumes on the UI thread, where LoadGpxFromFile is then called.
            await File.WriteAllTextAsync(tempFile, gpx).ConfigureAwait(true);
            _main?.LoadGpxFromFile(tempFile);
        }
        catch (Exception ex)
        {
            // Failures are only traced; the caller gets no error and nothing is loaded.
            Diag.WriteLine("TdCloudWindow.LoadDownloadedGpx failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Entschaerft einen uebergebenen Dateinamen (z.B. servergeliefert, Cloud-Funktionen oder Importdatei
    /// - auch relative Pfade wie "..\blub\evilFile") so, dass die temporaer in den Temp-Ordner geschriebene
    /// Datei nur nichts anderes als genau diese Datei sein kann: Pfaeden wird alles ausser dem letzten
    /// Dateinamensteil entzogen, Zeichen, die im Dateinamen unzulaessig sind, werden ersetzt, fehlt der
    /// Name ganz, wird ein eindeutig neuer gewaehlt.
    /// </summary>
    internal static string SichererTempDateiname(string? filename)
    {
        // "/" und "\" gleich behandeln, bevor nur der letzte Namensteil uebernommen wird
        var name = (filename ?? string.Empty).Replace('/', '\\');
        // Mapping '/' to '\' lets GetFileName strip both kinds of folder prefix on Windows, e.g.
        // "a/b\c.gpx" becomes "c.gpx".
        name = Path.GetFileName(name);

        foreach (var c in Path.GetInvalidFileNameChars())
        {
            // Each invalid character becomes '_', e.g. on Windows "a:b?.gpx" becomes "a_b_.gpx".
            name = name.Replace(c, '_');
        }

        // Null, empty or whitespace input, "." and ".." would not name a file inside the temp
        // folder, so a new GUID-based name is used instead.
        if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
        {
            name = $"TdCloud-{Guid.NewGuid():N}.gpx";
        }

        return name;
    }

    private Task PreviewDownloadedGpxAsync(string gpx, string filename, bool isTrack)
    {
        try
        {
            if (_main == null)
            {
                return Task.CompletedTask;
            }
            // Only the first track and the first route are kept, but the reader still runs to the
            // end of the text.
            GpxTrack? track = null;
            GpxRoute? route = null;
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(gpx)))
            using (var reader = new GpxReader(ms))
            {
                while (reader.Read())
                {
                    if (track == null && reader.ObjectType == GpxObjectType.Track)
                    {
                        track = reader.Track;
                    }
                    else if (route == null && reader.ObjectType == GpxObjectType.Route)
                    {
                        route = reader.Route;
                    }
                }
            }

            // If the text contains neither a track nor a route, no preview is set.
            if (track == null && route == null)
            {
                return Task.CompletedTask;
            }
            // isTrack only decides when both kinds are present; a lone track or route is shown
            // whatever isTrack says.
            if (track != null && route != null)
            {
                // nur den angeforderten Typ anzeigen
                if (isTrack)
                {
                    route = null;
                }
                else
                {
                    track = null;
                }
            }

            _main.SetCloudPreview(track, route, filename);
            // Brings the owner window, which shows the preview, to the front.
            Owner?.Activate();
        }
        catch (Exception ex)
        {
            Diag.WriteLine("TdCloudWindow.PreviewDownloadedGpx failed: " + ex.Message);
        }

        // Always completes successfully; parse errors are only traced.
        return Task.CompletedTask;
    }

    private Task<bool> ConfirmDeleteAsync(string name)
    {
        // The item name fills the placeholder of the localized confirmation text.
        var message = string.Format(Loc.Instance["TdCloud_ConfirmDelete"], name);
        return MessageBox.ConfirmAsync(this, message, Loc.Instance["TdCloud_ConfirmDeleteTitle"], MessageBoxIcon.Warning);
    }

    private Task<bool> ConfirmDeleteAllAsync(string message)
    {
        return MessageBox.ConfirmAsync(this, message, Loc.Instance["TdCloud_CautionTitle"], MessageBoxIcon.Warning);
    }

    private Task ShowInfoAsync(string title, string message)
    {
        return MessageBox.ShowAsync(this, message, title, MessageBoxIcon.Information);
    }

    private async Task CopyToClipboardAsync(string text)
    {
        try
        {
            // Without a clipboard nothing is copied and no error is raised.
            if (Clipboard != null)
            {
                await Clipboard.SetTextAsync(text);
            }
        }
        catch (Exception ex)
        {
            Diag.WriteLine("TdCloudWindow.CopyToClipboard failed: " + ex.Message);
        }
    }

    private GpxBounds? GetMapBounds()
    {
        // Sichtbaren Kartenausschnitt aus Mittelpunkt und Zoomstufe des MapViewModel abschaetzen
        var mapVm = _main?.Map;
        if (mapVm == null)
        {
            return null;
        }

        // The span halves with each zoom step; zoom 3 gives 360/8 = 45 degrees, so the bounds are
        // centre ±22.5 on both axes. Zoom values below 1 are treated as 1, which gives 180
        // degrees. The same span is used for latitude and longitude, and the results are not
        // clamped to valid coordinate ranges.
        var degreesVisible = 360.0 / Math.Pow(2, Math.Max(1, mapVm.ZoomLevel));
        return new GpxBounds
        {
            MinLatitude = mapVm.CenterLatitude - degreesVisible / 2,
            MaxLatitude = mapVm.CenterLatitude + degreesVisible / 2,
            MinLongitude = mapVm.CenterLongitude - degreesVisible / 2,
            MaxLongitude = mapVm.CenterLongitude + degreesVisible / 2
        };
    }

    private Task<EditItemData?> EditMetadataAsync(EditItemData data)
    {
        return TdCloudEditDialog.ShowDialogAsync(this, data);
    }

    private void OnWindowDragPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Presses on buttons, lists, text boxes, sliders or menus keep their normal behavior
        // instead of starting a window move.
        if (IsFromInteractiveControl(e.Source as Avalonia.Visual))
        {
            return;
        }

        BeginMoveDrag(e);
    }

    private static bool IsFromInteractiveControl(Avalonia.Visual? source)
    {
        // Walks up the visual parents and stops at this window, so the window itself and its
        // ancestors are never tested.
        for (var v = source; v != null && v is not TdCloudWindow; v = v.GetVisualParent())
        {
            if (v is Button or ComboBox or ComboBoxItem or TextBox or ListBox or ListBoxItem or
                Avalonia.Controls.Primitives.RangeBase or MenuItem or Menu)
            {
                return true;
            }
        }

        return false;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnFullScreenClick(object? sender, RoutedEventArgs e)
    {
        SetFullScreen(true);
    }

    private void OnQuitFullScreenClick(object? sender, RoutedEventArgs e)
    {
        SetFullScreen(false);
    }

    private void ToggleFullScreen()
    {
        // Decides from the actual WindowState, so it also works after a state change made outside
        // this class.
        SetFullScreen(WindowState != WindowState.FullScreen);
    }

    private void SetFullScreen(bool fullScreen)
    {
        WindowState = fullScreen ? WindowState.FullScreen : WindowState.Normal;
        // Set explicitly here as well; the PropertyChanged handler then writes the same value.
        IsFullScreen = fullScreen;
    }
}
