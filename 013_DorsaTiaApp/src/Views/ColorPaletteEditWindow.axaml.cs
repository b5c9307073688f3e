/*
 * Edits a color palette through a window-owned view model: Reset restores defaults, Save writes
 * the palette into the settings service and closes, and Close leaves without applying.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    public partial class ColorPaletteEditWindow : Window
    {
        private readonly ColorPaletteEditViewModel _vm = new();

        public ColorPaletteEditWindow()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        private void OnResetClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            _vm.ResetToDefaults();
        }

        private void OnSaveClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The settings service is looked up from the application container at click time, and
            // GetRequiredService throws if none is registered.
            var settings = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
            _vm.Apply(settings);
            Close();
        }

        private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Unlike Save, this skips Apply, so the edits never reach the settings service.
            Close();
        }
    }
}
