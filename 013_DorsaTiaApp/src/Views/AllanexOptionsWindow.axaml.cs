/*
 * Options dialog for the Allanex search. It loads stored values into two choice combos, a POI type
 * combo, a slider and two check boxes, then writes each later change back through ISettingsService
 * and saves at once. The constructor fills the controls before it attaches the change handlers.
 * Later reloads of the POI list set _laden so that resetting the combo writes nothing. The POI
 * types come from TdDatabase and are read again after the lookup editor closes. Another button
 * opens a list editor for the chosen type, passing a home location taken from settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using DorsaTia.App;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.Views.Database;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Views;

/// <summary>
/// Einstellungen der Allanex-Suche: Windigkeit, Wegpunkt-Typ, gesuchter POI-Typ,
/// Kakimeter-Stufe und das Meiden von Wendemanövern.
///
/// Alle Werte liegen in den gemeinsamen Einstellungen und werden bei jeder
/// Änderung sofort gespeichert.
/// </summary>
public partial class AllanexOptionsWindow : Window
{
    public const string KeyKakimeterLevel = "KakimeterLevel";
    public const string KeyWaypointType = "AllanexWaypointType"; // WaypointTyp: 0 = Alle, 1 = nur POI, 2 = nur Overlays
    public const string KeyWindingnessLevel = "AllanexWindingnessLevel"; // der "Windigkeit"-Wert: Low/Normal/High = 5/6/7
    public const string KeyPoiType = "AllanexPOIType"; // die gesuchte POI-Sorte (Name des POI-Typs)
    public const string KeyDisplayMap = "AllanexDisplayMap"; // Karte zeigen?
    public const string KeyTryAvoidUTurns = "AllanexTryAvoidUTurns"; // Wendemanöver meiden

    // Windigkeits-Stufen; gespeichert wird die Stufe selbst:
    private const int WindingnessLow = 5;    // kurvige Strecke
    private const int WindingnessNormal = 6; // normale Strecke
    private const int WindingnessHigh = 7;   // geradlinige Strecke

    private readonly ISettingsService? _settings;
    /// <summary>
    /// While true, Speichern, SpeichernBool and the POI type handler return without writing or
    /// saving.
    /// </summary>
    private bool _laden; // während des Ladens/Vorbelegens soll jede Änderung kein Speichern auslösen

    public AllanexOptionsWindow()
    {
        InitializeComponent();
        // Stays null when App.Services is null or has no ISettingsService. Every use goes through
        // a null check, so the window still works but stores nothing.
        _settings = App.Services?.GetService<ISettingsService>();
        // Runs before any handler is attached, so filling the controls here cannot trigger a save.
        Laden();

        // Key is passed as int? and is null when nothing is selected; Speichern drops null.
        WindingCombo.SelectionChanged += (_, _) => Speichern(KeyWindingnessLevel, (WindingCombo.SelectedItem as AllanexChoice)?.Key);
        WaypointTypeCombo.SelectionChanged += (_, _) => Speichern(KeyWaypointType, (WaypointTypeCombo.SelectedItem as AllanexChoice)?.Key);
        PoiTypeCombo.SelectionChanged += (_, _) =>
        {
            // Empty names are skipped, so a null selection after a reload leaves the stored type
            // untouched.
            if (_laden) return;
            if (PoiTypeCombo.SelectedItem is AllanexPoiTypeItem item && !string.IsNullOrEmpty(item.Name))
            {
                _settings?.Set(KeyPoiType, item.Name);
                _settings?.Save();
            }
        };
        // PropertyChanged fires for every property, so only Value changes are stored. The value is
        // rounded first, for example 3.6 is stored as 4.
        KakimeterSlider.PropertyChanged += (_, e) =>
        {
            if (e.Property == RangeBase.ValueProperty)
                Speichern(KeyKakimeterLevel, (int)Math.Round(KakimeterSlider.Value));
        };
        DisplayMapBox.IsCheckedChanged += (_, _) => SpeichernBool(KeyDisplayMap, DisplayMapBox.IsChecked == true);
        AvoidUTurnsBox.IsCheckedChanged += (_, _) => SpeichernBool(KeyTryAvoidUTurns, AvoidUTurnsBox.IsChecked == true);
    }

    /// <summary>
    /// The Task from ShowDialog is not awaited, so this returns as soon as the dialog opens.
    /// </summary>
    public static void Oeffnen(Window owner) => new AllanexOptionsWindow().ShowDialog(owner);

    private void Laden()
    {
        _laden = true;
        try
        {
            var windingChoices = new List<AllanexChoice>
            {
                new(WindingnessLow,    Loc.Instance["AbDlg_KakWindingLow"]),
                new(WindingnessNormal, Loc.Instance["AbDlg_KakWindingNormal"]),
                new(WindingnessHigh,   Loc.Instance["AbDlg_KakWindingHigh"]),
            };
            WindingCombo.ItemsSource = windingChoices;
            var windingLevel = _settings?.Get<int>(KeyWindingnessLevel, WindingnessLow) ?? WindingnessLow;
            // A stored level outside 5 to 7, for example 9, matches no entry and selects the first
            // one, Low.
            WindingCombo.SelectedItem = windingChoices.FirstOrDefault(c => c.Key == windingLevel) ?? windingChoices[0];

            var wpChoices = new List<AllanexChoice>
            {
                new(0, Loc.Instance["AbDlg_KakPoisAndOverlays"]),
                new(1, Loc.Instance["AbDlg_KakPoisOnly"]),
                new(2, Loc.Instance["AbDlg_KakOverlaysOnly"]),
            };
            WaypointTypeCombo.ItemsSource = wpChoices;
            // The same fallback applies here: an unknown stored value selects entry 0.
            var wpIndex = _settings?.Get<int>(KeyWaypointType, 0) ?? 0;
            WaypointTypeCombo.SelectedItem = wpChoices.FirstOrDefault(c => c.Key == wpIndex) ?? wpChoices[0];

            LadePoiTypen();

            // The default 0 is clamped to 1, so a missing setting shows level 1; a stored 8 shows
            // 5. The clamped value is not written back at this point.
            var level = Math.Clamp(_settings?.Get<int>(KeyKakimeterLevel, 0) ?? 0, 1, 5);
            KakimeterSlider.Value = level;

            DisplayMapBox.IsChecked = _settings?.Get<bool>(KeyDisplayMap, true) ?? true;
            AvoidUTurnsBox.IsChecked = _settings?.Get<bool>(KeyTryAvoidUTurns, true) ?? true;
        }
        finally
        {
            _laden = false;
        }
    }

    private void LadePoiTypen()
    {
        var db = App.Services?.GetService<TdDatabase>();
        var items = new List<AllanexPoiTypeItem>();
        if (db != null)
        {
            try
            {
                // Types with blank names are dropped, so every combo item carries a usable name.
                var typen = db.PoiTypes.GetAll().Where(p => !string.IsNullOrWhiteSpace(p.Name));
                foreach (var p in typen)
                    items.Add(new AllanexPoiTypeItem(p.Name, PathToBitmapConverter.Load(PoiIcons.ResolveIconPath(p.ThumbnailName))));
            }
            catch (Exception ex) { DebugLog.Write($"AllanexOptionsWindow.LadePoiTypen failed: {ex.Message}"); }
        }
        // If reading throws partway, the items added before the exception are still shown.
        PoiTypeCombo.ItemsSource = items;

        // vorauswählen: der gespeicherte PoiType, falls es ihn noch in der Datenbank gibt — sonst die erste Zeile.
        var gespeichert = _settings?.Get<string>(KeyPoiType, "") ?? "";
        // With an empty list the selection becomes null.
        PoiTypeCombo.SelectedItem = items.FirstOrDefault(i => i.Name == gespeichert) ?? items.FirstOrDefault();
    }

    private void Speichern(string key, int? value)
    {
        // A null value means the combo has no selection, so nothing is stored.
        if (_laden || value == null) return;
        _settings?.Set(key, value.Value);
        _settings?.Save();
    }

    private void SpeichernBool(string key, bool value)
    {
        if (_laden) return;
        _settings?.Set(key, value);
        _settings?.Save();
    }

    // Bleistift-Knopf: die POI-Typen im Typen-Editor nachschlagen/ändern.
    private async void OnEditPoiTypeClick(object? sender, RoutedEventArgs e)
    {
        var db = App.Services?.GetService<TdDatabase>();
        if (db == null) return;
        try
        {
            await DatabaseDialogs.ShowLookupEditorAsync(this, db, PoiLookupKind.Type);
            // danach das Typen-Verzeichnis frisch lesen, ohne dabei zu speichern.
            _laden = true;
            try { LadePoiTypen(); }
            finally { _laden = false; }
        }
        catch (Exception ex) { DebugLog.Write($"AllanexOptionsWindow.OnEditPoiTypeClick failed: {ex.Message}"); }
    }

    // "Feed My Brain": öffnet den Listen-Editor für die gerade gewählte POI-Sorte.
    private async void OnFeedMyBrainClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            var db = App.Services?.GetService<TdDatabase>();
            if (db == null) return;
            var poiName = (PoiTypeCombo.SelectedItem as AllanexPoiTypeItem)?.Name;
            var poiType = db.PoiTypes.FindByName(poiName);
            // Null when the window has no owner or the owner's DataContext is not a
            // MainWindowViewModel.
            var vm = Owner?.DataContext as MainWindowViewModel;
            var heimat = Heimatort();
            await new KakListEditorWindow(new KakListEditorViewModel(db, poiType), vm, heimat)
                .ShowDialog(this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"AllanexOptionsWindow.OnFeedMyBrainClick failed: {ex}");
            // The full exception goes to the log, while the user sees only its message.
            await MessageBox.ShowAsync(this, Loc.Instance["Suite_AllanexListFailed"] + ": " + ex.Message, Loc.Instance["R2K_Text_Error"], MessageBoxIcon.Error);
        }
    }

    // Heimatort aus HomeLatitude/HomeLongitude; MapCenterLat/Lon nur als Notnagel,
    // falls der Nutzer noch nie einen Ort festgelegt hat.
    private GeoLocation? Heimatort()
    {
        if (_settings == null) return null;
        // NaN is the marker for a missing value. Both coordinates must be present before the home
        // location is used.
        var lat = _settings.Get<double>("HomeLatitude", double.NaN);
        var lon = _settings.Get<double>("HomeLongitude", double.NaN);
        if (!double.IsNaN(lat) && !double.IsNaN(lon))
            return new GeoLocation(lat, lon);
        lat = _settings.Get<double>("MapCenterLat", double.NaN);
        lon = _settings.Get<double>("MapCenterLon", double.NaN);
        // The map centre fallback follows the same rule: if either value is missing, no location
        // is passed.
        return double.IsNaN(lat) || double.IsNaN(lon) ? null : new GeoLocation(lat, lon);
    }

    /// <summary>
    /// Closing needs no save, because every change has already been stored.
    /// </summary>
    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
