namespace DorsaTia.App.Services.Import;

/// <summary>
/// Auswahl auf der globalen Austausch-Seite („Gesamtaustausch").
///
/// Aktive Tracks, Routen und POIs, Datenbank-Tracks, -Routen und -POIs, Garage, Routing-Profile, Icons,
/// Routing-Overlays und Exporteinstellungen lassen sich getrennt wählen.
/// </summary>
public sealed record ImportAuswahl(
    bool AktiveTracks,
    bool AktiveRouten,
    bool AktivePois,
    bool DatenbankTracks,
    bool DatenbankRouten,
    bool DatenbankPois,
    bool Garage,
    bool RoutingProfile,
    bool Icons,
    bool RoutingOverlays,
    bool ExportEinstellungen)
{
    /// <summary>Alle heute auswählbaren Austauschteile.</summary>
    public static ImportAuswahl Alle => new(true, true, true, true, true, true, true, true, true, true, true);

    /// <summary>Nichts ausgewählt — Ausgangszustand vor dem Einschalten.</summary>
    public static ImportAuswahl Keine => new(false, false, false, false, false, false, false, false, false, false, false);

    /// <summary>
    /// Vorauswahl: alle Austauschteile außer den Exporteinstellungen.
    /// </summary>
    public static ImportAuswahl TD8Standard => Alle with { ExportEinstellungen = false };

    /// <summary>Ob POIs in irgendeiner Form gezogen werden (Aktivspeicher oder Datenbank).</summary>
    public bool BrauchtPois => AktivePois || DatenbankPois;

    /// <summary>Ob die Auswahl gar nichts enthält.</summary>
    public bool IstLeer => !AktiveTracks && !AktiveRouten && !AktivePois && !DatenbankTracks && !DatenbankRouten
                           && !DatenbankPois && !Garage && !RoutingProfile && !Icons && !RoutingOverlays
                           && !ExportEinstellungen;

    /// <summary>Liest die Auswahl; fehlende Schalter fallen auf die Vorauswahl zurück.</summary>
    public static ImportAuswahl LadeAus(Core.Services.ISettingsService s)
    {
        // Missing keys fall back to TD8Standard, so on first start every part except the export
        // settings is selected.
        var d = TD8Standard;
        // The argument order must match the record's positional parameters; swapping two Get calls
        // would silently load one switch into another.
        return new ImportAuswahl(
            s.Get("IsImportActiveTracksEnabled", d.AktiveTracks),
            s.Get("IsImportActiveRoutesEnabled", d.AktiveRouten),
            s.Get("IsImportActivePOIsEnabled", d.AktivePois),
            s.Get("IsImportDatabaseTracksEnabled", d.DatenbankTracks),
            s.Get("IsImportDatabaseRoutesEnabled", d.DatenbankRouten),
            s.Get("IsImportDatabasePOIsEnabled", d.DatenbankPois),
            s.Get("IsImportGarageEnabled", d.Garage),
            s.Get("IsImportRoutingProfilesEnabled", d.RoutingProfile),
            s.Get("IsImportIconsEnabled", d.Icons),
            s.Get("IsImportRoutingOverlaysEnabled", d.RoutingOverlays),
            s.Get("IsImportExportSettingsEnabled", d.ExportEinstellungen));
    }

    /// <summary>Merkt die Auswahl, damit die Seite beim nächsten Mal mit denselben Schaltern öffnet.</summary>
    public void SpeichereIn(Core.Services.ISettingsService s)
    {
        // The keys must stay identical to those in LadeAus, otherwise a saved switch is never read
        // back and its default returns.
        s.Set("IsImportActiveTracksEnabled", AktiveTracks);
        s.Set("IsImportActiveRoutesEnabled", AktiveRouten);
        s.Set("IsImportActivePOIsEnabled", AktivePois);
        s.Set("IsImportDatabaseTracksEnabled", DatenbankTracks);
        s.Set("IsImportDatabaseRoutesEnabled", DatenbankRouten);
        s.Set("IsImportDatabasePOIsEnabled", DatenbankPois);
        s.Set("IsImportGarageEnabled", Garage);
        s.Set("IsImportRoutingProfilesEnabled", RoutingProfile);
        s.Set("IsImportIconsEnabled", Icons);
        s.Set("IsImportRoutingOverlaysEnabled", RoutingOverlays);
        // Written even when false, so an explicit opt-out is kept instead of falling back to the
        // default on the next load.
        s.Set("IsImportExportSettingsEnabled", ExportEinstellungen);
    }
}
