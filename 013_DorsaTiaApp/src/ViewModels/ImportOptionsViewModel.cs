/*
 * Holds the import options dialog's eleven import flags, grouped in code as route planner,
 * database and USB flags. They are loaded once from ISettingsService in the constructor and
 * written back after every single change. Each generated change hook calls Merke, which packs all
 * flags into an ImportAuswahl and stores it. The select-all and deselect-all commands go through
 * Setze, so they save the same way. The OK and cancel commands only report a result through
 * Schliessen.
 */
namespace DorsaTia.App.ViewModels;

using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services.Import;
using DorsaTia.Core.Services;

/// <summary>
/// Die Einstellungen „Datei: Importoptionen“: welche Daten jeder Importweg holt,
/// je Weg getrennt – Routenplaner, Datenbank, USB, Garmin.
/// Jede Änderung speichert sofort: eine Auswahl, die nur der „OK“-Knopf übernähme,
/// ginge bei „Abbrechen“ (auch Alt+F4, Esc) oder über das X des Fensters verloren.
/// </summary>
public sealed partial class ImportOptionsViewModel : ObservableObject
{
    /// <summary>
    /// Read once in the constructor, then written by every Merke call for the lifetime of the
    /// dialog.
    /// </summary>
    private readonly ISettingsService _settings;

    public ImportOptionsViewModel(ISettingsService settings)
    {
        this._settings = settings;

        // The backing fields are assigned directly instead of the properties, so no change hook
        // fires while loading and the freshly loaded selection is not saved straight back.
        var auswahl = ImportAuswahl.LadeAus(settings);
        this._aktiveTracks = auswahl.AktiveTracks;
        this._aktiveRouten = auswahl.AktiveRouten;
        this._aktivePois = auswahl.AktivePois;
        this._datenbankTracks = auswahl.DatenbankTracks;
        this._datenbankRouten = auswahl.DatenbankRouten;
        this._datenbankPois = auswahl.DatenbankPois;
        this._garage = auswahl.Garage;
        this._routingProfile = auswahl.RoutingProfile;
        this._icons = auswahl.Icons;
        this._routingOverlays = auswahl.RoutingOverlays;
        this._exportEinstellungen = auswahl.ExportEinstellungen;
    }

    // Routenplaner
    [ObservableProperty]
    private bool _aktiveTracks;

    /// <summary>
    /// Like every hook below, this stores a snapshot of all eleven flags, not only the one that
    /// changed.
    /// </summary>
    partial void OnAktiveTracksChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _aktiveRouten;

    partial void OnAktiveRoutenChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _aktivePois;

    partial void OnAktivePoisChanged(bool value) => this.Merke();

    // Datenbank
    [ObservableProperty]
    private bool _datenbankTracks;

    partial void OnDatenbankTracksChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _datenbankRouten;

    partial void OnDatenbankRoutenChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _datenbankPois;

    partial void OnDatenbankPoisChanged(bool value) => this.Merke();

    // USB
    [ObservableProperty]
    private bool _garage;

    partial void OnGarageChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _routingProfile;

    partial void OnRoutingProfileChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _icons;

    partial void OnIconsChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _routingOverlays;

    partial void OnRoutingOverlaysChanged(bool value) => this.Merke();

    [ObservableProperty]
    private bool _exportEinstellungen;

    partial void OnExportEinstellungenChanged(bool value) => this.Merke();

    /// <summary>Schließt den Dialog mit dem Ergebnis.</summary>
    public Action<bool>? Schliessen { get; set; }

    /// <summary>Die Auswahl, wie der Anwender sie eingestellt hat.</summary>
    public ImportAuswahl Auswahl => new(
        this.AktiveTracks,
        this.AktiveRouten,
        this.AktivePois,
        this.DatenbankTracks,
        this.DatenbankRouten,
        this.DatenbankPois,
        this.Garage,
        this.RoutingProfile,
        this.Icons,
        this.RoutingOverlays,
        this.ExportEinstellungen);

    /// <summary>Übernimmt die Auswahl sofort.</summary>
    private void Merke() => this.Auswahl.SpeichereIn(this._settings);

    /// <summary>
    /// Assigning through the properties fires each changed flag's hook in turn. Going from all off
    /// to all on therefore saves eleven times, and each earlier save holds a partly applied
    /// selection. Flags already at their target value raise no hook and cause no save.
    /// </summary>
    private void Setze(ImportAuswahl a)
    {
        this.AktiveTracks = a.AktiveTracks;
        this.AktiveRouten = a.AktiveRouten;
        this.AktivePois = a.AktivePois;
        this.DatenbankTracks = a.DatenbankTracks;
        this.DatenbankRouten = a.DatenbankRouten;
        this.DatenbankPois = a.DatenbankPois;
        this.Garage = a.Garage;
        this.RoutingProfile = a.RoutingProfile;
        this.Icons = a.Icons;
        this.RoutingOverlays = a.RoutingOverlays;
        this.ExportEinstellungen = a.ExportEinstellungen;
    }

    /// <summary>Alles anwählen.</summary>
    [RelayCommand]
    private void SelectAll() => this.Setze(ImportAuswahl.Alle);

    /// <summary>Alles abwählen.</summary>
    [RelayCommand]
    private void DeselectAll() => this.Setze(ImportAuswahl.Keine);

    /// <summary>
    /// Nothing is saved here, because every change was stored as it happened. Without a Schliessen
    /// handler the command does nothing.
    /// </summary>
    [RelayCommand]
    private void Ok() => this.Schliessen?.Invoke(true);

    /// <summary>
    /// Reports false only; settings already saved by Merke stay as they are.
    /// </summary>
    [RelayCommand]
    private void Cancel() => this.Schliessen?.Invoke(false);
}
