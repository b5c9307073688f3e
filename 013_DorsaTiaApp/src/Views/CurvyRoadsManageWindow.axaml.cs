using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Dialog „Kurvendaten verwalten": Datensatz installieren, aktualisieren, löschen und
/// die angezeigten Stufen wählen.
/// </summary>
public partial class CurvyRoadsManageWindow : Window
{
    public CurvyRoadsManageWindow()
    {
        InitializeComponent();
    }

    public CurvyRoadsManageWindow(CurvyRoadsManageViewModel vm) : this()
    {
        DataContext = vm;
        vm.PickCurvyDataFileAsync = PickCurvyDataFileAsync;
    }

    /// <summary>Dateiauswahl für einen Kurvendaten-Satz (*.pmtiles); null bei Abbruch.</summary>
    private async Task<string?> PickCurvyDataFileAsync()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Instance["Settings_CurvyDataPath"],
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(Loc.Instance["CurvyManage_PmtilesFileType"]) { Patterns = new[] { "*.pmtiles" } }
            }
        });
        return files?.FirstOrDefault()?.TryGetLocalPath();
    }

    private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
