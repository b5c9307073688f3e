using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DorsaTia.App.Views;

public partial class RoutingProfileEditWindow : Window
{
    /// <summary>
    /// Startet die Routen-Berechnung für das aktuell gewählte Profil (über WireRouteActions gesetzt).
    /// </summary>
    private Func<Task>? _berechnen;

    /// <summary>
    /// Verwirft die berechnete Route (über WireRouteActions gesetzt).
    /// </summary>
    private Action? _verwerfen;

    public RoutingProfileEditWindow()
    {
        InitializeComponent();
        // The conflict notifier is re-attached whenever the DataContext changes, so a replaced
        // view model also gets its messages shown over this window.
        DataContextChanged += (_, _) =>
        {
            if (Vm is not null)
                Vm.AvoidsViewModel.ConflictNotifier = message => MessageBox.ShowAsync(this, message, Loc.Instance["Text_Information"], MessageBoxIcon.Information);
        };
    }

    private RoutingProfileEditViewModel? Vm => DataContext as RoutingProfileEditViewModel;

    /// <summary>
    /// Wiring happens on open rather than in the constructor so the DataContext is already set when
    /// IsSettingsViewActive is copied.
    /// </summary>
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        VerdrahteMitHauptfenster();
    }

    /// <summary>
    /// Verbindet den Dialog mit dem ViewModel des Hauptfensters:
    ///  - IsSettingsViewActive wird aus IsSettingsVisible übernommen
    ///  - Berechnen/Verwerfen werden nur verdrahtet, wenn im Hauptfenster eine Route mit
    ///    Routenpunkten ausgewählt ist
    /// Ist das ViewModel des Hauptfensters nicht verfügbar, bleiben Berechnen/Verwerfen
    /// inaktiv, der Rest des Dialogs funktioniert aber unverändert.
    /// </summary>
    private void VerdrahteMitHauptfenster()
    {
        MainWindowViewModel? main;
        // Any failure resolving the main view model is swallowed so the dialog still opens; with a
        // null result only the route actions stay inactive.
        try { main = App.Services?.GetService<MainWindowViewModel>(); }
        catch { main = null; }

        if (Vm is not null)
            Vm.IsSettingsViewActive = main?.IsSettingsVisible ?? false;

        // The pattern counts as a route only when the selected item has a source route with at
        // least one route point; an empty or missing list leaves both route buttons disabled.
        var istHauptdokumentRoute = main?.RoutesList.SelectedItem?.SourceRoute is { RoutePoints.Count: > 0 };
        if (main is not null && istHauptdokumentRoute)
            WireRouteActions(() => BerechneRouteAsync(main), () => VerwerfeBerechnung(main));
        else
            WireRouteActions(null, null);
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // Confirming is refused while the view model is missing or invalid; the dialog then stays
        // open.
        if (Vm is not { IsValid: true })
            return;
        Close(true);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void OnPreviousProfileClick(object? sender, RoutedEventArgs e)
    {
        Vm?.Jump(forward: false);
    }

    private void OnNextProfileClick(object? sender, RoutedEventArgs e)
    {
        Vm?.Jump(forward: true);
    }

    /// <summary>
    /// Setzt die Routen-Aktionen für die Knöpfe Berechnen/Verwerfen. Ist eine Aktion null,
    /// bleibt der zugehörige Knopf deaktiviert.
    /// </summary>
    public void WireRouteActions(Func<Task>? berechnen, Action? verwerfen)
    {
        _berechnen = berechnen;
        _verwerfen = verwerfen;

        // Setting IsEnabled locally here replaces the XAML binding to IsValid on these two
        // buttons, so after wiring they no longer follow validation.
        if (this.FindControl<Button>("ButtonCalculateRoute") is { } calc)
            calc.IsEnabled = berechnen is not null;
        if (this.FindControl<Button>("ButtonResetRoute") is { } reset)
            reset.IsEnabled = verwerfen is not null;
    }

    private async void OnCalculateRouteClick(object? sender, RoutedEventArgs e)
    {
        if (_berechnen is null)
            return;
        // async void handler: exceptions must be caught here, since anything escaping would not
        // reach a caller and is instead shown in a message box.
        try { await _berechnen(); }
        catch (Exception ex) { await MessageBox.ShowAsync(this, ex.Message, "", MessageBoxIcon.Error); }
    }

    private async void OnResetRouteClick(object? sender, RoutedEventArgs e)
    {
        if (_verwerfen is null)
            return;
        try
        {
            _verwerfen();
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, ex.Message, "", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Übernimmt die Einstellungen des Dialogs ins Profil, wählt es samt passendem Provider
    /// im Hauptfenster aus und startet die Berechnung: im Route-Editor, wenn dort eine Route
    /// geöffnet ist, sonst für die aktuelle Route.
    /// </summary>
    private async Task BerechneRouteAsync(MainWindowViewModel main)
    {
        if (Vm is not { } vm)
            return;

        // Dialog settings must be written into the profile before selecting it, otherwise the
        // calculation would run with the stored, unedited values.
        vm.ApplyTo(vm.Profile);

        // Bevorzugt das gleichnamige (gleiche GUID) Profil aus der Liste des Hauptfensters.
        var resolved = main.Routing.Profiles.FirstOrDefault(p => p.GUID == vm.Profile.GUID) ?? vm.Profile;
        // The profile with the same GUID from the main list is preferred so the selection matches
        // an existing list entry; the dialog's own instance is only a fallback.
        main.Routing.SelectedRoutingProfile = resolved;

        // The provider is only replaced when one resolves for the profile; otherwise the
        // previously selected provider stays in place.
        if (main.Routing.ResolveProviderFor(resolved) is { } provider)
            main.Routing.SelectedProvider = provider;

        // The route editor takes precedence whenever it has a route open; the current route of the
        // main window is calculated only otherwise.
        if (main.RouteEditor.Route is not null)
            await main.RouteEditor.CalculateRouteCommand.ExecuteAsync(null);
        else
            await main.CalculateCurrentRouteCommand.ExecuteAsync(null);
    }

    private static void VerwerfeBerechnung(MainWindowViewModel main)
    {
        // Im Route-Editor nur dessen Route zurücksetzen, sonst alle berechneten Routen.
        if (main.RouteEditor.Route is not null)
            main.RouteEditor.ResetCalculatedRoutesCommand.Execute(null);
        else
            main.ClearAllCalculatedRoutesCommand.Execute(null);
    }

    private async void OnAddIconClick(object? sender, RoutedEventArgs e)
    {
        if (Vm is null)
            return;

        var storage = StorageProvider;
        var options = new FilePickerOpenOptions
        {
            Title = Loc.Instance["Rp_SelectIcon"],
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("PNG/JPG") { Patterns = ["*.png", "*.jpg", "*.jpeg"] }
            ]
        };

        var files = await storage.OpenFilePickerAsync(options);
        // Only the first pick is used; files without a local path are silently ignored like a
        // cancelled picker.
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(path))
            return;

        try
        {
            Vm.AddCustomIcon(path);
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, ex.Message, "", MessageBoxIcon.Error);
        }
    }
}
