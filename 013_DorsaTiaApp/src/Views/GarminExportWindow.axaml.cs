/*
 * Code-behind for the map export window. Whenever the DataContext changes, it hands this window's
 * confirm and inform dialogs and its folder picker to the view model as callbacks. It starts a
 * search as soon as the window opens. Escape and the close button both call Close, so they both
 * reach OnClosing, where a close attempt during a running operation becomes a cancel request
 * instead.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Fenster für den Kartenexport. InitializeComponent wird vom axaml-Source-Generator
    /// ergänzt.
    /// </summary>
    public partial class GarminExportWindow : Window
    {
        public GarminExportWindow()
        {
            InitializeComponent();

            // Auto-Suche beim Öffnen.
            Opened += OnOpened;

            // Schließen während einer laufenden Operation löst deren Abbruch aus.
            Closing += OnClosing;
            // Escape schließt das Fenster. Registrierung im Tunnel-Modus, damit die Taste
            // vor den Controls im Fenster ankommt.
            AddHandler(Avalonia.Input.InputElement.KeyDownEvent,
                OnWindowKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            // Bei DataContext-Änderung neu verdrahten.
            DataContextChanged += (_, _) => { Wire(); };
        }

        /// <summary>
        /// Null whenever the DataContext is not a GarminExportViewModel, which is why every handler
        /// checks it and then does nothing.
        /// </summary>
        private DorsaTia.App.ViewModels.GarminExportViewModel? Vm =>
            DataContext as DorsaTia.App.ViewModels.GarminExportViewModel;

        private void Wire()
        {
            var vm = Vm;
            if (vm == null) return;

            // Each callback captures this window as the dialog owner. Assigning the properties
            // again on every DataContext change replaces the earlier delegates instead of stacking
            // them.
            vm.Confirm = msg => DorsaTia.App.Helpers.MessageBox.ConfirmAsync(this, msg,
                DorsaTia.App.Localization.Loc.Instance["Text_Question"],
                DorsaTia.App.Helpers.MessageBoxIcon.Question);
            vm.Inform = msg => DorsaTia.App.Helpers.MessageBox.ShowAsync(this, msg,
                DorsaTia.App.Localization.Loc.Instance["GarminExport_Title"],
                DorsaTia.App.Helpers.MessageBoxIcon.Warning);

            // Folder-Picker.
            vm.PickFolder = PickFolderAsync;
        }

        private async Task<string?> PickFolderAsync()
        {
            try
            {
                var options = new FolderPickerOpenOptions
                {
                    Title = DorsaTia.App.Localization.Loc.Instance["GarminExport_ChooseFolderTitle"],
                    AllowMultiple = false
                };
                // With AllowMultiple false, at most one folder comes back. A cancelled dialog
                // gives an empty list, so FirstOrDefault yields null and the method returns null.
                var picked = await StorageProvider.OpenFolderPickerAsync(options);
                var first = picked?.FirstOrDefault();
                // Returns null for a folder that has no local file system path.
                return first?.TryGetLocalPath();
            }
            catch (Exception ex)
            {
                // A picker failure is only logged and is reported to the view model as null, the
                // same result as a cancelled dialog.
                Trace.WriteLine($"GarminExportWindow.PickFolder: {ex.Message}", "Warning");
                return null;
            }
        }

        /// <summary>
        /// The exception is caught here because it would otherwise escape an async void handler,
        /// where no caller can observe it.
        /// </summary>
        private async void OnOpened(object? sender, EventArgs e)
        {
            try
            {
                var vm = Vm;
                if (vm != null)
                    await vm.SearchAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarminExportWindow.OnOpened: {ex}", "Warning");
            }
        }

        private void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            var vm = Vm;
            // While busy, closing is vetoed after the cancel is requested. The window stays open,
            // and the user has to close it again once the operation has stopped.
            if (vm != null && vm.IsBusy)
            {
                vm.CancelCommand.Execute(null);
                e.Cancel = true; // Busy-Schließung abbrechen.
            }
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
        {
            if (e.Key != Avalonia.Input.Key.Escape) return;
            // Because the handler runs in the tunnel phase, marking the key handled keeps controls
            // inside the window from also processing Escape.
            e.Handled = true;
            Close();
        }
    }
}
