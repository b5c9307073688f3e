using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Export;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Auswahl der Navigationsgeräte: die angehakten Geräte schalten ihre Exportprofile ein
/// (<see cref="DeviceSelectorViewModel"/>).
/// </summary>
public partial class DeviceSelectorWindow : Window
{
    private readonly DeviceSelectorViewModel? _vm;
    private readonly bool _allowSelect = true;

    public DeviceSelectorWindow()
    {
        InitializeComponent();
    }

    public DeviceSelectorWindow(DeviceSelectorViewModel vm, bool allowSelect)
    {
        _vm = vm;
        _allowSelect = allowSelect;
        DataContext = vm;
        InitializeComponent();
        // Ohne Auswahl zeigt der Dialog die eingestellten Geräte nur an.
        DeviceList.IsEnabled = allowSelect;
    }

    /// <summary>
    /// Zeigt die Geräteauswahl. Mit <paramref name="fromStartup"/> nur, solange die Einstellung
    /// "DisplayDeviceSelectorView" es verlangt (Vorgabe: ja); sonst immer.
    /// </summary>
    public static async Task ShowAsync(Window owner, ExportProfileStore store, ISettingsService settings,
        bool fromStartup = false, bool allowSelect = true)
    {
        // No export profiles, nothing to choose from.
        if (store.Profiles.Count == 0) return;
        if (fromStartup && !settings.Get(DeviceSelectorViewModel.ShowAtStartupKey, true)) return;

        var vm = new DeviceSelectorViewModel(store, settings);
        await new DeviceSelectorWindow(vm, allowSelect).ShowDialog(owner);
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // Without selection the dialog only shows the devices and stores nothing.
        if (_allowSelect) _vm?.Commit();
        Close();
    }
}
