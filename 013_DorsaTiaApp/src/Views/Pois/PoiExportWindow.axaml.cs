/*
 * Hosts the POI export view model in a window and hands it UI callbacks: folder and audio-file
 * pickers, confirm and info message boxes captioned with the localized export title, and closing
 * on request. Once the window opens, it awaits the view model's AskToReadAllPoisIfEmptyAsync. A
 * title-bar double-tap or a button toggles full screen.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Views.Pois;

public partial class PoiExportWindow : Window, IWindowPersistance
{
    private readonly PoiExportViewModel _vm;

    public string PersistanceName => "POIListEditorView";


    public PoiExportWindow(PoiExportViewModel vm)
    {
        _vm = vm;
        // DataContext is set before InitializeComponent so bindings resolve against the view model
        // from the start.
        DataContext = vm;

        InitializeComponent();

        // Sets Windows persistance value
        WindowPositionManager.Current.Attach(this);

        // The view model gets these pickers as delegates, so it can ask for paths without touching
        // StorageProvider itself.
        vm.PickFolderAsync = PickFolderAsync;
        vm.PickWarningSoundAsync = PickWarningSoundAsync;


        vm.ConfirmAsync = message => MessageBox.ConfirmAsync(this, message, Loc.Instance["Poi_Text_POIExport"], MessageBoxIcon.Warning);
        vm.ShowMessageAsync = message => MessageBox.ShowAsync(this, message, Loc.Instance["Poi_Text_POIExport"], MessageBoxIcon.Information);

        vm.CloseRequested += () =>
        {
            Close();
        };

        // Runs only after the window is shown, so any prompt has a visible owner.
        Opened += async (_, _) =>
        {
            await _vm.AskToReadAllPoisIfEmptyAsync();
        };
    }

    private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void OnToggleFullScreen(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void ToggleFullScreen()
    {
        WindowState = WindowState == WindowState.FullScreen
            ? WindowState.Normal
            : WindowState.FullScreen;

        // Read after the toggle, so the buttons match the new state; a missing button is skipped.
        bool isFull = WindowState == WindowState.FullScreen;

        var btnEnter = this.FindControl<Button>("ButtonFullScreen");
        if (btnEnter is not null)
            btnEnter.IsVisible = !isFull;

        var btnExit = this.FindControl<Button>("ButtonQuitFullScreen");
        if (btnExit is not null)
            btnExit.IsVisible = isFull;
    }


    private async Task<string?> PickFolderAsync()
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Instance["Poi_Title_SelectExportDirectory"],
            AllowMultiple = false
        });

        // Yields null when the picker is cancelled (empty list) or the folder has no local path.
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }

    // Open Audio File Picker
    private async Task<string?> PickWarningSoundAsync()
    {
        // The audio filter comes first, with All as a fallback.
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Instance["Poi_Label_WarningSound"],
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Audio") { Patterns = ["*.mp3", "*.wav"] },
                FilePickerFileTypes.All
            }
        });

        return files.FirstOrDefault()?.TryGetLocalPath();
    }
}
