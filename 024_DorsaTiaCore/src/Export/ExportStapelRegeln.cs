namespace DorsaTia.Core.Export;

/// <summary>
/// Reine Regeln für den Stapelexport mehrerer Routen:
/// welche Ziele den Stapelmodus unterstützen, Anzahl Vorgänge pro Route×Ziel,
/// Ordner-Schlüssel, Dialogtitel und Abschlussmeldung.
/// </summary>
public static class ExportStapelRegeln
{
    /// <summary>Schlüssel für den zuletzt verwendeten Exportordner.</summary>
    public const string LastExportPathKey = "LastExportPath";

    /// <summary>Schlüssel für den zuletzt verwendeten Ordner des BMW-Bimmer-Exports.</summary>
    public const string LastBMWBimmerExportFolderKey = "LastBMWBimmerExportFolder";

    /// <summary>
    /// Schlüssel für den zuletzt verwendeten Ordner: BMW-Bimmer hat einen eigenen,
    /// alle anderen Formate teilen sich einen gemeinsamen.
    /// </summary>
    public static string OrdnerSchluessel(ExportRouteFormat format) =>
        format == ExportRouteFormat.BMWBimmerXML
            ? LastBMWBimmerExportFolderKey
            : LastExportPathKey;

    /// <summary>
    /// Ressourcenschlüssel für den Titel des Ordnerdialogs zum gegebenen Format.
    /// </summary>
    public static string OrdnerdialogTitelSchluessel(ExportRouteFormat format) => format switch
    {
        ExportRouteFormat.ITN => "Ex_TitleExportRouteToItnFile",
        ExportRouteFormat.BMWBimmerXML => "Ex_TitleBMWBimmerRouteExport",
        ExportRouteFormat.JSON => "Ex_TitleExportRouteInJSONFormat",
        _ => "Ex_SelectFolder"
    };

    /// <summary>
    /// Kann "Alle Routen" exportiert werden? Nur im fortgeschrittenen Modus, mit gewählter Route,
    /// ohne gewählten Track, bei mehr als einer Route und solange weder Animation noch Video läuft.
    /// </summary>
    public static bool KannAlleRoutenExportieren(
        bool fortgeschritten, bool trackGewaehlt, bool routeGewaehlt, int routenAnzahl,
        bool animationLaeuft, bool videoLaeuft = false) =>
        fortgeschritten
        && !trackGewaehlt
        && routeGewaehlt
        && routenAnzahl > 1
        && !animationLaeuft
        && !videoLaeuft;

    /// <summary>
    /// Unterstützt das Ziel den Stapelexport mehrerer Routen?
    /// </summary>
    public static bool IstZielImStapelUnterstuetzt(ExportRouteTarget ziel) => ziel switch
    {
        ExportRouteTarget.FileSystem => true,
        ExportRouteTarget.Device => true,
        ExportRouteTarget.InstantSharing => true,
        ExportRouteTarget.BaseCamp => true,
        ExportRouteTarget.Cloud => true,
        ExportRouteTarget.Application => true,
        _ => false
    };

    /// <summary>
    /// Braucht das Ziel einen Ordnerdialog? Nur beim Dateisystem.
    /// </summary>
    public static bool BrauchtOrdnerdialog(ExportRouteTarget ziel) => ziel == ExportRouteTarget.FileSystem;

    /// <summary>
    /// Erwartete Vorgänge: InstantSharing: Routen × Anzahl Freigabeordner;
    /// andere unterstützte Ziele: einer pro Route; sonst 0.
    /// </summary>
    public static int ErwarteteVorgaenge(ExportRouteTarget ziel, int routen, int freigabeOrdner) =>
        ziel == ExportRouteTarget.InstantSharing
            ? routen * freigabeOrdner
            : IstZielImStapelUnterstuetzt(ziel) ? routen : 0;

    /// <summary>
    /// Bricht der Stapel beim ersten Fehler ab? Nur beim Ziel Device.
    /// </summary>
    public static bool BrichtBeimErstenFehlerAb(ExportRouteTarget ziel) => ziel == ExportRouteTarget.Device;

    /// <summary>
    /// Abschlussmeldung aus <paramref name="gelungen"/> exportierten Routen und
    /// <paramref name="fehler"/> fehlgeschlagenen Vorgängen.
    /// </summary>
    public static ExportStapelMeldung Abschlussmeldung(ExportRouteTarget ziel, int gelungen, int fehler,
        ExportRouteFormat format = ExportRouteFormat.Undefined)
    {
        // ITN ins Dateisystem ohne einen einzigen Erfolg gilt als fehlgeschlagen.
        if (ziel == ExportRouteTarget.FileSystem && format == ExportRouteFormat.ITN && gelungen == 0)
            return ExportStapelMeldung.Fehlgeschlagen;

        // Checked after the ITN rule, so a FileSystem ITN batch with zero successes never reaches
        // the default branch.
        switch (ziel)
        {
            case ExportRouteTarget.BaseCamp:
                return ExportStapelMeldung.Keine;
            // Device needs at least one success and no failures; any failure counts as a failed
            // batch.
            case ExportRouteTarget.Device:
                return fehler <= 0 && gelungen != 0
                    ? ExportStapelMeldung.AnzahlExportiertNachGeraet
                    : ExportStapelMeldung.Fehlgeschlagen;
            // InstantSharing judges only the failure count, so zero successes with zero failures
            // still reports completion.
            case ExportRouteTarget.InstantSharing:
                return fehler <= 0
                    ? ExportStapelMeldung.ExportAbgeschlossen
                    : ExportStapelMeldung.MitFehlernBeendet;
            // Other targets report a count as soon as one route succeeded, even when some
            // operations failed.
            default:
                return gelungen <= 0
                    ? ExportStapelMeldung.MitFehlernBeendet
                    : ExportStapelMeldung.AnzahlExportiert;
        }
    }
}
