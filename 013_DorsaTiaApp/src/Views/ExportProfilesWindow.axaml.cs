/*
 * Avalonia code-behind for the export profile editor window, which passes user actions on to the
 * injected view model and holds little state of its own. Creating or editing a profile opens
 * ExportProfileEditDialog and hands a non-null result to the view model. File pickers supply
 * picture paths and an application path, and two handlers open external web pages. The view model
 * is saved when the window is closed through the close button.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class ExportProfilesWindow : Window, IWindowPersistance
{
    /// <summary>
    /// The same instance is also the DataContext, so bindings and these handlers work on one shared
    /// view model.
    /// </summary>
    private readonly ExportProfilesEditorViewModel _vm;
    /// <summary>
    /// A fixed name exposed through IWindowPersistance.
    /// </summary>
    public string PersistanceName => "ExportProfilesView";

    public ExportProfilesWindow(ExportProfilesEditorViewModel vm)
    {
        _vm = vm;
        // DataContext is set before InitializeComponent, so the XAML bindings find the view model
        // as soon as they are created.
        DataContext = vm;
        InitializeComponent();

        WindowPositionManager.Current.Attach(this);
    }

    private void OnTitleBarPressed(object? s, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Dragging starts only on a left press that is not on an interactive control, so buttons
        // in the title bar still get their clicks.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && !WindowDrag.IsOnInteractiveControl(e.Source))
            BeginMoveDrag(e);
    }

    // ── New profile ──────────────────────────────────────────
    private async void OnNewClick(object? sender, RoutedEventArgs e)
    {
        // A new profile starts with an empty name, the TDNative provider and a null culture.
        var result = await ExportProfileEditDialog.ShowAsync(this,
            Loc.Instance["Title_CreateExportSettings"],
            Loc.Instance["Hint_CreateExportSettings"],
            "", Core.Export.ExportRouteProviderType.TDNative,
            _vm.ProviderOptions,
            null);

        // A null result leaves the profile list unchanged.
        if (result != null)
            _vm.AddWithProvider(result.Name, result.Provider, result.Culture);
    }

    // ── Rename / edit profile ─────────────────────────────────
    private async void OnRenameClick(object? sender, RoutedEventArgs e)
    {
        var p = _vm.SelectedProfile;
        // Nothing happens when no profile is selected.
        if (p == null) return;

        var result = await ExportProfileEditDialog.ShowAsync(this,
            Loc.Instance["Title_EditExportSettings"],
            Loc.Instance["Hint_EditExportSettings"],
            p.DisplayName, p.ProviderType,
            _vm.ProviderOptions,
            p.Culture);

        if (result != null)
            _vm.ApplyNameAndProvider(result.Name, result.Provider, result.Culture);
    }

    // ── Add picture ──────────────────────────────────────────
    private async void OnAddPictureClick(object? sender, RoutedEventArgs e)
    {
        var storage = StorageProvider;
        var opts = new FilePickerOpenOptions
        {
            Title = Loc.Instance["Exp_AddPicture"],
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Bilder")
                {
                    Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.bmp", "*.gif" }
                }
            }
        };

        var files = await storage.OpenFilePickerAsync(opts);
        foreach (var f in files)
        {
            // TryGetLocalPath can return null for items that have no local file path, and those
            // items are skipped.
            var path = f.TryGetLocalPath();
            if (!string.IsNullOrEmpty(path)) _vm.AddImagePath(path);
        }
    }

    // ── Browse executable ─────────────────────────────────────
    private async void OnBrowseApplicationClick(object? sender, RoutedEventArgs e)
    {
        var storage = StorageProvider;
        var opts = new FilePickerOpenOptions
        {
            Title = Loc.Instance["Ex_SelectApplication"],
            AllowMultiple = false
        };

        // If the picker is cancelled, the list is empty, so file and path become null and
        // ApplicationPath is not changed.
        var file = (await storage.OpenFilePickerAsync(opts)).FirstOrDefault();
        var path = file?.TryGetLocalPath();
        if (!string.IsNullOrEmpty(path)) _vm.ApplicationPath = path;
    }

    // ── Help / Translate ──────────────────────────────────────
    private void OnTranslateClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // If there is no selection or no description, an empty text is sent, and
            // EscapeDataString encodes the text for the query string.
            var text = _vm.SelectedProfile?.Description ?? "";
            var url  = $"https://translate.google.com/?sl=auto&tl=en&op=translate&text={Uri.EscapeDataString(text)}";
            // UseShellExecute is needed so the address opens in the default browser.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch { }
    }

    private void OnHelpClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // As in the translate handler, any failure to launch is silently ignored.
            Process.Start(new ProcessStartInfo("https://www.routeplanner-help.example") { UseShellExecute = true });
        }
        catch { }
    }

    /// <summary>
    /// Save runs before Close, so the view model's state is written while the window is still open.
    /// </summary>
    private void OnCloseClick(object? sender, RoutedEventArgs e) { _vm.Save(); Close(); }
}
