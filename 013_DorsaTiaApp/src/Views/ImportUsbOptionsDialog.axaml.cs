using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Modal dialog that asks the user which file kinds to pull off a
    /// connected device during a USB import. The caller blocks on
    /// <see cref="ShowAsync"/> and only proceeds when the returned
    /// <see cref="UsbImportOptions"/> is non-null.
    /// </summary>
    public partial class ImportUsbOptionsDialog : Window
    {
        private readonly ImportUsbOptionsViewModel _vm;

        /// <summary>Parameterless ctor for XAML previewer / Avalonia code-gen.</summary>
        public ImportUsbOptionsDialog() : this(new ImportUsbOptionsViewModel(new DesignSettings()))
        {
        }

        public ImportUsbOptionsDialog(ImportUsbOptionsViewModel vm)
        {
            _vm = vm;
            // DataContext is set before InitializeComponent so bindings resolve against the view
            // model as soon as the XAML loads.
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog modally and returns the user's chosen options, or
        /// <c>null</c> when the user cancels — callers should treat null as
        /// "abort the whole import" rather than "use empty options".
        /// </summary>
        public static async Task<UsbImportOptions?> ShowAsync(
            Window owner,
            ISettingsService settings)
        {
            // A fresh view model per call, so nothing from an earlier dialog carries over except
            // what the settings service holds.
            var vm = new ImportUsbOptionsViewModel(settings);
            var dlg = new ImportUsbOptionsDialog(vm);
            // The task completes with whatever value reaches Close, which is the options from OK
            // or null from Cancel.
            return await dlg.ShowDialog<UsbImportOptions?>(owner);
        }

        private async void OnOkClick(object? sender, RoutedEventArgs e)
        {
            var options = _vm.ToOptions();
            // Picking nothing is a no-op — tell the user instead of silently
            // closing with an empty options object that would do nothing.
            if (options.IsEmpty)
            {
                // The dialog stays open after the message so the user can tick something;
                // returning here skips both saving and closing.
                await MessageBox.ShowAsync(
                    this,
                    Loc.Instance["Ex_UsbOptNothingSelected"],
                    Loc.Instance["Ex_UsbOptTitle"],
                    MessageBoxIcon.Information);
                return;
            }
            // Choices are saved only once a non-empty selection is confirmed, so a cancel or an
            // empty pick leaves the stored preferences as they were.
            _vm.Persist();
            Close(options);
        }

        private void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            // null signals "user cancelled" — the caller must abort.
            Close(null);
        }

        /// <summary>
        /// No-op <see cref="ISettingsService"/> for the XAML designer; the
        /// dialog still lays out without real user prefs to preview against.
        /// </summary>
        private sealed class DesignSettings : ISettingsService
        {
            /// <summary>
            /// Every read returns the caller's default, so the designer shows the dialog as if no
            /// preferences had ever been saved.
            /// </summary>
            public T Get<T>(string key, T defaultValue = default!) => defaultValue;
            public void Set<T>(string key, T value) { }
            public bool Contains(string key) => false;
            public void Save() { }
            public void Load() { }
            public System.Collections.Generic.IReadOnlyList<SettingEntry> Snapshot() => Array.Empty<SettingEntry>();
        }
    }
}
