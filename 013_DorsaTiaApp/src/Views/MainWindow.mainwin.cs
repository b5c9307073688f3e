using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // ── Karte einpassen ───────────────────────────────────────────────────────

    /// <summary>Passt die Karte auf projizierte Punkte (Kartenkoordinaten) ein; ein einzelner
    /// Punkt wird nur zentriert.</summary>
    private void FitMapToPoints(IReadOnlyList<(double x, double y)> punkte, int durationMs = 300)
    {
        if (punkte.Count == 0) return;
        if (punkte.Count == 1)
        {
            MapControl.Map.Navigator.CenterOn(new Mapsui.MPoint(punkte[0].x, punkte[0].y), durationMs);
            return;
        }
        FitMapToBox(new Mapsui.MRect(punkte.Min(p => p.x), punkte.Min(p => p.y),
            punkte.Max(p => p.x), punkte.Max(p => p.y)), durationMs);
    }

    /// <summary>Zoomt auf ein Rechteck in Kartenkoordinaten, mit 10 % Rand auf jeder Seite.</summary>
    private void FitMapToBox(Mapsui.MRect box, int durationMs = 300)
    {
        var rand = Math.Max(box.Width, box.Height) * 0.10;
        MapControl.Map.Navigator.ZoomToBox(box.Grow(rand), Mapsui.MBoxFit.Fit, durationMs);
    }

    // ── Werkzeugreihe ─────────────────────────────────────────────────────────

    /// <summary>Blendet eine benannte Huelle der Werkzeugreihe ein oder aus.</summary>
    private void SetzeWerkzeugHuelle(string name, bool sichtbar)
    {
        if (MapOverlayToolbarBar.FindControl<Control>(name) is { } huelle)
            huelle.IsVisible = sichtbar;
    }

    // ── Pro-Hinweise ──────────────────────────────────────────────────────────

    /// <summary>Pro-Funktion ohne Freigabe → Hinweis und auf Wunsch die Shopseite.</summary>
    private async Task ShowGoProAsync(string textKey, string titleKey)
    {
        if (!await MessageBox.ConfirmAsync(this, Loc.Instance[textKey], Loc.Instance[titleKey], MessageBoxIcon.Information))
            return;

        // German UI cultures get the German shop page, every other culture the English product page.
        string url = CultureInfo.CurrentUICulture.Name.StartsWith("de", StringComparison.OrdinalIgnoreCase)
            ? "https://www.product-site.example/shop"
            : "https://www.product-site.example/en/produkt/pro-edition-en";
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { Trace.WriteLine($"MainWindow.ShowGoProAsync failed: {ex.Message}"); }
    }

    private Task ShowTdCloudGoProAsync() => ShowGoProAsync("TdCloud_GoProMessage", "TdCloud_GoProTitle");

    // ── TdCloud ───────────────────────────────────────────────────────────────

    private async void OnUploadRouteToCloudClick(object? sender, RoutedEventArgs e)
        => await UploadToCloudAsync(_vm?.RoutesList.SelectedItem, isTrack: false);

    private async void OnUploadTrackToCloudClick(object? sender, RoutedEventArgs e)
        => await UploadToCloudAsync(_vm?.TrackList.SelectedItem, isTrack: true);

    /// <summary>Oeffnet die TdCloud-Ansicht (Suche, eigene Uploads).</summary>
    private void OnTdCloudClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        var vm = new TdCloudViewModel(_vm, App.Services.GetRequiredService<CloudGpxService>(),
            App.Services.GetService<ISettingsService>());
        new TdCloudWindow(vm, _vm).Show(this);
    }

    // ── Neue Routen ───────────────────────────────────────────────────────────

    private void OnCreateNewRouteClick(object? sender, RoutedEventArgs e)
        => _vm?.CreateNewRouteCommand.Execute(null);

    /// <summary>Oeffnet das KI-Routing (Aiden).</summary>
    private void OnCreateAiRouteClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        var vm = new AiRoutingViewModel(_vm,
            App.Services.GetRequiredService<ISettingsService>(),
            App.Services.GetRequiredService<IGeocodingService>(),
            App.Services.GetService<AiRoutingService>() ?? new AiRoutingService());
        new AiRoutingWindow(vm).Show(this);
    }

    // ── Koordinaten ───────────────────────────────────────────────────────────

    /// <summary>Liest Breite und Laenge (Punkt oder Komma als Dezimalzeichen) und prueft die
    /// Wertebereiche.</summary>
    private static bool TryParseCoordinateParts(string? breite, string? laenge, out double lat, out double lon)
    {
        lon = 0;
        return TryParseGrad(breite, 90, out lat) & TryParseGrad(laenge, 180, out lon);
    }

    private static bool TryParseGrad(string? text, double grenze, out double wert)
        => double.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out wert)
           && Math.Abs(wert) <= grenze;

    // ── Dateien ───────────────────────────────────────────────────────────────

    /// <summary>Teilt die gewaehlten Pfade nach Endung auf, da LiesKartenmaterial jede Liste
    /// als eine Dateiart behandelt.</summary>
    private async Task VerteileNachEndungAsync(IReadOnlyList<string> pfade)
    {
        foreach (var gruppe in pfade.GroupBy(p => Path.GetExtension(p).ToLowerInvariant()))
            await LiesKartenmaterial(gruppe.ToList());
    }

    /// <summary>"Importieren | Alle Daten" — liest den Gesamtaustausch aus dem Synchronisationsordner.</summary>
    internal Task ShellImportAllAsync() => ImportAllExchangeFilesAsync();

    /// <summary>Laedt eine abgelegte GPX-Datei; ohne lokalen Pfad ueber ihren Datenstrom.</summary>
    private async Task LoadGpxFile(IStorageFile datei)
    {
        if (_vm is null) return;
        try
        {
            var pfad = datei.TryGetLocalPath();
            if (!string.IsNullOrEmpty(pfad))
            {
                _vm.LoadGpxFromFile(pfad);
                return;
            }
            await using var stream = await datei.OpenReadAsync();
            _vm.LoadGpxFromStream(stream, datei.Name);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"LoadGpxFile('{datei.Name}') fehlgeschlagen: {ex}");
        }
    }

    /// <summary>Waehlt einen Freigabeordner; der Einstellungsschluessel steht im Tag des Absenders.</summary>
    private async void OnSharingBrowseClick(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.Tag is not string pfadSchluessel) return;
        var ordner = (await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Instance["Db_Text_SelectFolder"],
            AllowMultiple = false
        })).FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(ordner)) return;
        var settings = App.Services.GetRequiredService<ISettingsService>();
        settings.Set(pfadSchluessel, ordner);
        settings.Save();
    }

    // ── Archiv und Listen ─────────────────────────────────────────────────────

    /// <summary>Zieht eine Datei aus dem Archivbaum (auf die Spurenliste, siehe OnListeDrop).</summary>
    private async void OnArchivDragStart(ArchiveItemViewModel knoten, PointerPressedEventArgs e)
    {
        if (knoten.IsFolder || string.IsNullOrEmpty(knoten.FullPath)) return;
        var daten = new DataObject();
        daten.Set(FormatArchivDatei, knoten.FullPath);
        await DragDrop.DoDragDrop(e, daten, DragDropEffects.Copy);
    }

    /// <summary>Markierte Tracks werden gemeinsam gezeichnet: jede Aenderung zeichnet neu.</summary>
    private void OnTrackItemIsSelectedChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(RouteItemViewModel.IsSelected))
            UpdateMapRoutes();
    }

    /// <summary>Nach dem Schliessen der Willkommensseite folgt das Angebot der Offline-Einrichtung.</summary>
    private void OnWelcomeBrowserPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != IsVisibleProperty || e.NewValue is not false || sender is not Window browser) return;
        browser.PropertyChanged -= OnWelcomeBrowserPropertyChanged;
        _ = OfferOfflineSetupAsync(false);
    }
}
