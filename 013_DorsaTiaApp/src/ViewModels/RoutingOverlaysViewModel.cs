/*
 * Keeps the dialog's list of routing overlays in step with the RoutingOverlayStore and saves the
 * display settings through ISettingsService. Every change to the list (Rebuild, RemoveOverlay,
 * RemoveAll) detaches or attaches the item PropertyChanged handlers, refreshes the count-dependent
 * properties and commands, and ends in OnVisibilityChanged, which saves the hidden set and asks
 * the map to redraw. The view supplies the file, folder, colour and URL dialogs and the map
 * callbacks as delegate properties. When one of these is unset, the matching command does nothing.
 * The default colour, stroke width and opacity come from fixed choice lists and are written back
 * whenever they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Routing;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Dialog "Routenmarkierungen" (RoutingOverlaysActivity.java): Liste der
/// geladenen .rov-Dateien mit Sichtbarkeits-Checkbox, Fokussieren, Entfernen und
/// Alle-markieren/-demarkieren.
/// </summary>
public partial class RoutingOverlaysViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the loaded overlays. The Overlays collection below is rebuilt from it and never
    /// changes it by itself.
    /// </summary>
    private readonly RoutingOverlayStore _store;
    /// <summary>
    /// Holds the visibility, the active view and the default look. Every change is followed by
    /// Save.
    /// </summary>
    private readonly ISettingsService _settings;

    // Die Overlays als eigenes Listenmodell je Eintrag (Sichtbarkeit
    // umschaltbar), Spiegelbild von _store.Overlays.
    public ObservableCollection<RoutingOverlayItemViewModel> Overlays { get; } = new();

    // Dateidialog zur Auswahl der Markierungsdateien.
    public Func<Task<IReadOnlyList<string>>>? PickFiles { get; set; }

    // Eine Kartenaktualisierung (Markierungsschicht neu rendern).
    public Action? RefreshMap { get; set; }

    // Den Ausschnitt auf eine Markierung zentrieren (Fokus-Schaltfläche).
    public Action<RoutingOverlay>? FocusOverlay { get; set; }

    // Das Dialogfenster schließen.
    public Action? CloseRequested { get; set; }

    // Den Zielordner für den Export der ausgewählten Markierungen wählen. Liefert den Ordner oder null.
    public Func<Task<string>>? PickExportFolder { get; set; }

    // Eine Webadresse im Browser öffnen (Overlays holen).
    public Action<string>? OpenUrl { get; set; }

    // Eine Statusmeldung setzen.
    public Action<string>? Report { get; set; }

    // Farbwähler je Routenmarkierung. Liefert die gewählte Farbe oder null.
    public Func<string, Task<string?>>? PickColor { get; set; }

    // Dateidialog „Speichern unter" für den Einzelexport. Liefert Pfad oder null.
    public Func<RoutingOverlay, Task<string?>>? PickExportFile { get; set; }

    // Umwandeln in Routen: liefert die Anzahl entstandener Routen.
    public Func<RoutingOverlay, int>? ConvertToRoutes { get; set; }

    /// <summary>
    /// These are computed, so they raise no change events themselves. RaiseCounts must be called
    /// after every change to Overlays.
    /// </summary>
    public bool HasOverlays => Overlays.Count > 0;
    public bool HasNoOverlays => Overlays.Count == 0;

    /// <summary>
    /// The choice lists are property initializers, so they are already filled when this body reads
    /// them.
    /// </summary>
    public RoutingOverlaysViewModel(RoutingOverlayStore store, ISettingsService settings)
    {
        _store = store;
        _settings = settings;

        // Gespeicherte Standardfarbe (ARGB-Hex), Strichstärke und Deckkraft laden.
        var hex = settings.Get("RoutingOverlayColorHex", "#FFFF1493") ?? "#FFFF1493";
        // Matches the saved hex case-insensitively. The fallback default "#FFFF1493" is not among
        // ColorChoices, so without a saved match the first entry is used.
        _selectedColor = ColorChoices.FirstOrDefault(c =>
            string.Equals(c.Hex, hex, StringComparison.OrdinalIgnoreCase)) ?? ColorChoices[0];
        // Mit Toleranz vergleichen; ohne Treffer gilt Strichstärke 5.
        var breite = settings.Get("RoutingOverlayThickness", 5.0);
        // The thickness is stored as a double, so it is compared within 0.01. A saved 6.0 matches
        // none of 1–5, 7, 9, 11 and falls back to 5.
        _overlayThickness = ThicknessChoices.FirstOrDefault(t => Math.Abs(t.Wert - breite) < 0.01)
                            ?? ThicknessChoices.First(t => Math.Abs(t.Wert - 5) < 0.01);
        var deckkraft = settings.Get("RoutingOverlayOpacityPercent", 40);
        // Opacity must match exactly. A saved 45 is not one of 10, 20 … 100 and falls back to 40.
        _overlayOpacity = OpacityChoices.FirstOrDefault(o => o.Prozent == deckkraft)
                          ?? OpacityChoices.First(o => o.Prozent == 40);

        // The backing fields above are assigned directly, so the On…Changed hooks do not run
        // during construction. No settings are rewritten and no map refresh is requested.
        Rebuild();
    }

    // Baut die Listenmodelle neu aus dem Speicher.
    private void Rebuild()
    {
        // Detaches the old items first, so discarded items no longer reach OnItemPropertyChanged.
        foreach (var item in Overlays)
            item.PropertyChanged -= OnItemPropertyChanged;
        Overlays.Clear();
        foreach (var overlay in _store.Overlays)
        {
            var item = new RoutingOverlayItemViewModel(overlay, OnVisibilityChanged);
            item.PropertyChanged += OnItemPropertyChanged;
            Overlays.Add(item);
        }
        // New items start without a brush, so the current default brush is handed to each of them
        // here.
        ReicheGlobaleFarbeDurch();
        RaiseCounts();
    }

    private void ReicheGlobaleFarbeDurch()
    {
        // Orange is used only if SelectedColor is null.
        var global = SelectedColor?.Brush ?? Brushes.Orange;
        foreach (var item in Overlays)
            item.GlobalBrush = global;
    }

    private void OnItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Farbänderung eines Eintrags: Verfügbarkeit der Farbbefehle neu prüfen.
        if (e.PropertyName is nameof(RoutingOverlayItemViewModel.HasOwnColor)
            or nameof(RoutingOverlayItemViewModel.ColorHex))
        {
            // The CanExecute of both colour commands depends on HasOwnColor. The toolkit does not
            // re-evaluate it on its own.
            SetOverlayColorCommand.NotifyCanExecuteChanged();
            ResetOverlayColorCommand.NotifyCanExecuteChanged();
        }
    }

    private void RaiseCounts()
    {
        OnPropertyChanged(nameof(HasOverlays));
        OnPropertyChanged(nameof(HasNoOverlays));
        // These three commands test HasOverlays, so they must be re-queried after each count
        // change.
        RemoveAllCommand.NotifyCanExecuteChanged();
        ShowOverlaysCommand.NotifyCanExecuteChanged();
        HideOverlaysCommand.NotifyCanExecuteChanged();
    }

    // Sichtbarkeit geändert: Schicht neu rendern, Stand merken.
    private void OnVisibilityChanged()
    {
        // The store produces the hidden set itself. The item visibility is already applied there
        // before this callback runs.
        _settings.Set("RoutingOverlayHidden", _store.HiddenNamesJson());
        _settings.Save();
        // HasSelectedOverlays counts visible items, so every visibility change can enable or
        // disable export.
        ExportSelectedCommand.NotifyCanExecuteChanged();
        RefreshMap?.Invoke();
    }

    [RelayCommand]
    private async Task AddOverlaysAsync()
    {
        if (PickFiles == null) return;
        // An empty result means the dialog was cancelled. The list and settings stay untouched.
        var paths = await PickFiles();
        if (paths.Count == 0) return;
        foreach (var path in paths)
            _store.Add(path, RoutingOverlayLayerManager.ReadRoute);
        // Rebuilds the whole list once after all files are added, rather than once per file.
        Rebuild();
        // Wie in der App (RoutingOverlaysActivity.onFilePicked): einen neuen Satz
        // gleich sichtbar schalten – ein unsichtbar geladener Satz wäre sonst
        // kaum zu finden.
        IsRoutingOverlayActive = true;
        // Saves the hidden set and redraws even if the active flag was already true.
        OnVisibilityChanged();
    }

    [RelayCommand]
    private void RemoveOverlay(RoutingOverlayItemViewModel? item)
    {
        if (item == null) return;
        // Detaches before removal, so the removed item stops triggering command re-checks.
        item.PropertyChanged -= OnItemPropertyChanged;
        _store.Remove(item.Overlay);
        Overlays.Remove(item);
        // Counts are raised before SchalteAusWennLeer, which reads HasOverlays.
        RaiseCounts();
        SchalteAusWennLeer();
        OnVisibilityChanged();
    }

    [RelayCommand(CanExecute = nameof(HasOverlays))]
    private void RemoveAll()
    {
        foreach (var item in Overlays)
            item.PropertyChanged -= OnItemPropertyChanged;
        _store.RemoveAll();
        Overlays.Clear();
        RaiseCounts();
        SchalteAusWennLeer();
        OnVisibilityChanged();
    }

    // Ohne Markierung kann die Arbeitsansicht nicht auf Markierungen stehen –
    // die Route käme sonst nie wieder.
    private void SchalteAusWennLeer()
    {
        // Only switches off. Adding overlays sets the flag again separately in AddOverlaysAsync.
        if (!HasOverlays)
            IsRoutingOverlayActive = false;
    }

    [RelayCommand]
    private void Focus(RoutingOverlayItemViewModel? item)
    {
        if (item == null) return;
        FocusOverlay?.Invoke(item.Overlay);
    }

    [RelayCommand]
    private void SelectAll() => SetAll(true);

    [RelayCommand]
    private void UnselectAll() => SetAll(false);

    /// <summary>
    /// SetVisibleSilently avoids one save and redraw per item. OnVisibilityChanged then runs once
    /// for the whole batch.
    /// </summary>
    private void SetAll(bool visible)
    {
        foreach (var item in Overlays)
            item.SetVisibleSilently(visible);
        OnVisibilityChanged();
    }

    // Arbeitsansicht (IsRoutingOverlayActive, Einstellung): solange sie aktiv
    // ist, zeigt die Karte die Markierungen.
    public bool IsRoutingOverlayActive
    {
        // This flag is stored only in the settings and has no field. Its default is true.
        get => _settings.Get("IsRoutingOverlayActive", true);
        set
        {
            // The early return on an unchanged value avoids a redundant save, events and redraw.
            if (IsRoutingOverlayActive == value) return;
            _settings.Set("IsRoutingOverlayActive", value);
            _settings.Save();
            OnPropertyChanged(nameof(IsRoutingOverlayActive));
            // The mirrored property has no setter of its own, so its change is raised here.
            OnPropertyChanged(nameof(IsRoutingOverlayHidden));
            ShowOverlaysCommand.NotifyCanExecuteChanged();
            HideOverlaysCommand.NotifyCanExecuteChanged();
            RefreshMap?.Invoke();
        }
    }

    // Gespiegelte Eigenschaft, damit die Bindung nicht selbst invertieren muss.
    public bool IsRoutingOverlayHidden => !IsRoutingOverlayActive;

    [RelayCommand(CanExecute = nameof(KannAnschalten))]
    private void ShowOverlays() => IsRoutingOverlayActive = true;

    /// <summary>
    /// Show is offered only when there are overlays and the view is inactive. Hide needs overlays
    /// and an active view.
    /// </summary>
    private bool KannAnschalten() => HasOverlays && !IsRoutingOverlayActive;

    [RelayCommand(CanExecute = nameof(KannAusschalten))]
    private void HideOverlays() => IsRoutingOverlayActive = false;

    private bool KannAusschalten() => HasOverlays && IsRoutingOverlayActive;

    [RelayCommand(CanExecute = nameof(KannFarbeWaehlen))]
    private async Task SetOverlayColorAsync(RoutingOverlayItemViewModel? item)
    {
        if (item == null || PickColor == null) return;
        // The picker starts from the item's own colour, or, if that is null, from the colour kept
        // by the last reset.
        var hex = await PickColor(
            item.ColorHex ?? item.Overlay.ObsoleteColorHex);
        // A null or empty result is treated as a cancel.
        if (string.IsNullOrEmpty(hex)) return;

        item.ColorHex = hex;
        RefreshMap?.Invoke();
    }

    /// <summary>
    /// Picking is offered only for items that have no own colour yet. Items with an own colour must
    /// be reset first.
    /// </summary>
    private bool KannFarbeWaehlen(RoutingOverlayItemViewModel? item)
        => PickColor != null && item is { HasOwnColor: false };

    [RelayCommand(CanExecute = nameof(KannFarbeZuruecksetzen))]
    private void ResetOverlayColor(RoutingOverlayItemViewModel? item)
    {
        if (item == null || !item.HasOwnColor) return;
        // Die letzte eigene Farbe bleibt als Vorgabe für den Farbwähler erhalten.
        item.Overlay.ObsoleteColorHex = item.ColorHex;
        item.ColorHex = null; // zurück zur Standardfarbe
        RefreshMap?.Invoke();
    }

    private bool KannFarbeZuruecksetzen(RoutingOverlayItemViewModel? item)
        => item is { HasOwnColor: true };

    [RelayCommand]
    private void SaveOverlayName(RoutingOverlayItemViewModel? item)
    {
        if (item == null) return;
        // Copies the edited name into the overlay before writing, so Speichere writes the new
        // name.
        item.UebernimmNamen();
        // Die veränderte Datei zurückschreiben (RoutingOverlaysView.saveNameButtonClick).
        if (_store.Speichere(item.Overlay))
            Report?.Invoke(Loc.Instance["Rt_Status_OverlayNameSaved"]);
    }

    [RelayCommand(CanExecute = nameof(KannEinzelnExportieren))]
    private async Task ExportOverlayAsync(RoutingOverlayItemViewModel? item)
    {
        if (item == null || PickExportFile == null) return;
        var ziel = await PickExportFile(item.Overlay);
        if (string.IsNullOrEmpty(ziel)) return;
        // The status count is fixed at 1 because only a single file is written.
        if (RoutingOverlayWriter.Exportiere(RoutingOverlayWriter.AlsRoute(item.Overlay), ziel))
            Report?.Invoke(string.Format(Loc.Instance["Rt_Status_OverlaysExported"], 1));
    }

    private bool KannEinzelnExportieren(RoutingOverlayItemViewModel? item)
        => PickExportFile != null && item != null;

    [RelayCommand(CanExecute = nameof(KannUmwandeln))]
    private void ConvertOverlayToRoute(RoutingOverlayItemViewModel? item)
    {
        if (item == null || ConvertToRoutes == null) return;
        var anzahl = ConvertToRoutes(item.Overlay);
        // A result of zero or less means nothing was converted. The dialog stays open and no
        // status is shown.
        if (anzahl <= 0) return;
        Report?.Invoke(string.Format(Loc.Instance["Rt_Status_OverlayConverted"], anzahl));
        CloseRequested?.Invoke();
    }

    private bool KannUmwandeln(RoutingOverlayItemViewModel? item)
        => ConvertToRoutes != null && item is { PointCount: >= 2 };

    // Bezugsquelle für Markierungen (RoutingOverlaysView.getButtonClick).
    public const string OverlayShopUrl = "https://www.overlay-shop.example/routing-overlays";

    /// <summary>
    /// Does nothing if OpenUrl is unset.
    /// </summary>
    [RelayCommand]
    private void GetOverlays() => OpenUrl?.Invoke(OverlayShopUrl);

    [RelayCommand(CanExecute = nameof(HasSelectedOverlays))]
    private async Task ExportSelectedAsync()
    {
        if (PickExportFolder == null) return;
        // "Selected" here means visible. The list is taken before the folder dialog opens.
        var gewaehlt = Overlays.Where(o => o.IsVisible).ToList();
        if (gewaehlt.Count == 0) return;
        var ordner = await PickExportFolder();
        if (string.IsNullOrEmpty(ordner)) return;

        var anzahl = 0;
        foreach (var item in gewaehlt)
        {
            // Each file name is derived from the item's displayed name with the ".rov" extension.
            var ziel = Path.Combine(ordner,
                RoutingOverlayWriter.DateinameAus(item.Name, ".rov"));
            if (RoutingOverlayWriter.Exportiere(RoutingOverlayWriter.AlsRoute(item.Overlay), ziel))
                anzahl++;
        }
        // Reports the number of files actually written, which can be 0 if every export fails.
        Report?.Invoke(string.Format(Loc.Instance["Rt_Status_OverlaysExported"], anzahl));
    }

    /// <summary>
    /// Computed on demand. ExportSelectedCommand is re-queried in OnVisibilityChanged.
    /// </summary>
    public bool HasSelectedOverlays => Overlays.Any(o => o.IsVisible);

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke();

    /// <summary>
    /// Eight widths. The constructor and OnOverlayThicknessChanged use 5 as the default.
    /// </summary>
    public IReadOnlyList<RoutingOverlayThicknessChoice> ThicknessChoices { get; } =
        new[] { 1.0, 2, 3, 4, 5, 7, 9, 11 }.Select(w => new RoutingOverlayThicknessChoice(w)).ToList();

    // overlay_opacity_10 … overlay_opacity_100
    public IReadOnlyList<RoutingOverlayOpacityChoice> OpacityChoices { get; } =
        Enumerable.Range(1, 10).Select(i => new RoutingOverlayOpacityChoice(i * 10)).ToList();

    // overlay_color_pink … overlay_color_white (ColorUtils.colorsArray)
    public IReadOnlyList<RoutingOverlayColorChoice> ColorChoices { get; } = new[]
    {
        ("#FFFF00FF", "Rt_Color_Pink"),
        ("#FFFF0000", "Rt_Color_Red"),
        ("#FF00FF00", "Rt_Color_Green"),
        ("#FF0000FF", "Rt_Color_Blue"),
        ("#FFFFFF00", "Rt_Color_Yellow"),
        ("#FFFFA500", "Rt_Color_Orange"),
        ("#FF40E0D0", "Rt_Color_Turquoise"),
        ("#FF000000", "Rt_Color_Black"),
        ("#FFFFFFFF", "Rt_Color_White"),
    }.Select(p => new RoutingOverlayColorChoice(p.Item1, p.Item2)).ToList();

    /// <summary>
    /// The toolkit generates the SelectedColor, OverlayThickness and OverlayOpacity properties. It
    /// calls the matching partial On…Changed hook only when the value actually changes.
    /// </summary>
    [ObservableProperty]
    private RoutingOverlayColorChoice _selectedColor;

    [ObservableProperty]
    private RoutingOverlayThicknessChoice _overlayThickness;

    [ObservableProperty]
    private RoutingOverlayOpacityChoice _overlayOpacity;

    partial void OnSelectedColorChanged(RoutingOverlayColorChoice value)
    {
        // Writes the hex value, then passes the new brush to every item before the map redraws.
        _settings.Set("RoutingOverlayColorHex", value?.Hex ?? "#FFFF1493");
        _settings.Save();
        ReicheGlobaleFarbeDurch();
        RefreshMap?.Invoke();
    }

    partial void OnOverlayThicknessChanged(RoutingOverlayThicknessChoice value)
    {
        // A null choice saves the default width 5.0.
        _settings.Set("RoutingOverlayThickness", value?.Wert ?? 5.0);
        _settings.Save();
        RefreshMap?.Invoke();
    }

    partial void OnOverlayOpacityChanged(RoutingOverlayOpacityChoice value)
    {
        // A null choice saves the default of 40 percent.
        _settings.Set("RoutingOverlayOpacityPercent", value?.Prozent ?? 40);
        _settings.Save();
        RefreshMap?.Invoke();
    }
}
