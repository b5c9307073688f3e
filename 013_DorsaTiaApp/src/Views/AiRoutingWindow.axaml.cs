/*
 * Hosts the AI routing view model and gives it the operations only a window can do: file dialogs
 * for loading prompt text and choosing a prompt name, and a confirmation that opens a shop page in
 * the browser. The view-model constructor chains to the parameterless one, so the XAML is loaded
 * and the window is attached to the position manager before the view model and its delegates are
 * set. F11, a title-bar double tap and a toggle handler all share one full-screen switch.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    public partial class AiRoutingWindow : Window, IWindowPersistance
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why OnClosing calls
        /// through ?.
        /// </summary>
        private readonly AiRoutingViewModel _vm;

        public string PersistanceName => "AIRoutingView";

        public AiRoutingWindow()
        {
            InitializeComponent();
            WindowPositionManager.Current.Attach(this);
        }

        public AiRoutingWindow(AiRoutingViewModel vm) : this()
        {
            _vm = vm;
            DataContext = vm;
            // Assigning these delegates lets the view model request dialogs and the shop prompt
            // without holding a reference to the window.
            vm.PickPromptToOpen = PickPromptToOpenAsync;
            vm.PickPromptNameToSave = PickPromptNameToSaveAsync;
            vm.ShowGoProRequested = ShowGoProAsync;
        }

        /// <summary>Kein GoPro-Feature (auch nicht gekauft) → Hinweis und Verzweigung zum Shop.</summary>
        private async Task ShowGoProAsync()
        {
            var msg = Loc.Instance["Aiw_GoProMessage"];
            // If the user declines, the method returns without opening anything.
            if (!await MessageBox.ConfirmAsync(this, msg, Loc.Instance["Aiw_GoProTitle"], MessageBoxIcon.Information))
                return;

            // Matching is by prefix, so "de-DE" and "de-AT" get the first page, while "en-US" or
            // an empty invariant name get the second.
            var culture = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string url = culture.StartsWith("de", StringComparison.OrdinalIgnoreCase)
                ? "https://www.product-site.example/shop"
                : "https://www.product-site.example/en/produkt/pro-edition-en";
            // UseShellExecute lets the OS open the URL with its default handler. A failure is only
            // traced, so the window stays open and usable.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { Trace.WriteLine($"AiRoutingWindow.ShowGoProAsync failed: {ex.Message}"); }
        }

        private void OnToggleFullScreen(object sender, RoutedEventArgs e) => Umschalten();
        private void OnTitleBarDoubleTapped(object sender, RoutedEventArgs e) => Umschalten();

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F11 is marked handled and not passed to the base, so it never reaches other key
            // handling.
            if (e.Key == Key.F11)
            {
                Umschalten();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Any state other than FullScreen, including Maximized, switches to FullScreen. Leaving
        /// full screen always gives Normal, not the state held before.
        /// </summary>
        private void Umschalten() => WindowState = WindowState == WindowState.FullScreen
            ? WindowState.Normal
            : WindowState.FullScreen;

        private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            // Runs before the base closing logic, so the view model persists on every close path.
            _vm?.PersistOnClose();
            base.OnClosing(e);
        }

        private void OnShowHelp(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions from the help call are only traced and never shown to the user.
                Hilfe.Oeffne("https://www.product-site.example/ai-routing");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AiRoutingWindow.OnShowHelp failed: {ex.Message}");
            }
        }

        /// <summary>System-Dateidialog zum Öffnen einer gespeicherten Prompt-Vorlage.</summary>
        private async Task<string> PickPromptToOpenAsync()
        {
            // A null result just leaves the picker without a suggested start folder.
            var folder = await StorageProvider.TryGetFolderFromPathAsync(AiPromptStore.GetDirectory());

            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Aiw_LoadPromptTitle"],
                AllowMultiple = false,
                SuggestedStartLocation = folder,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(Loc.Instance["Aiw_TextFileType"]) { Patterns = new[] { "*.txt" } },
                    FilePickerFileTypes.All
                }
            });
            // A cancelled dialog gives an empty list, so FirstOrDefault yields null, which is
            // returned as "nothing chosen".
            var file = files.FirstOrDefault();
            if (file == null) return null;

            try
            {
                await using var stream = await file.OpenReadAsync();
                using var reader = new StreamReader(stream);
                // Reads the whole file as one string; the reader is disposed before the stream
                // because the declarations unwind in reverse order.
                return await reader.ReadToEndAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AiRoutingWindow.PickPromptToOpen failed: {ex.Message}");
                // Read errors also return null, so the caller cannot tell them apart from a
                // cancelled dialog.
                return null;
            }
        }

        /// <summary>System-Dateidialog zum Speichern der Textprompt-Eingabe (bevorzugt im Prompt-Ordner).</summary>
        private async Task<string> PickPromptNameToSaveAsync()
        {
            var folder = await StorageProvider.TryGetFolderFromPathAsync(AiPromptStore.GetDirectory());

            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Instance["Aiw_SavePromptTitle"],
                SuggestedStartLocation = folder,
                SuggestedFileName = Loc.Instance["Aiw_SavePromptDefaultName"],
                DefaultExtension = "txt",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType(Loc.Instance["Aiw_TextFileType"]) { Patterns = new[] { "*.txt" } }
                }
            });

            // Only the bare name is returned, e.g. "Notes.txt" becomes "Notes"; the folder the
            // user picked is discarded.
            return file == null ? null : Path.GetFileNameWithoutExtension(file.Name);
        }
    }
}
