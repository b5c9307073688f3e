using DorsaTia.App.Services.Garage;
using DorsaTia.App.Services.Routing;
using DorsaTia.Core.Export;
using DorsaTia.Core.Routing;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Import;

public static partial class Gesamtaustausch
{
    /// <summary>
    /// Übernimmt die Einstellungen eines Austauschordners gemäß der Auswahl: Garage (samt Symbolen),
    /// Routing-Profile (samt Symbolen), Icons (samt POI-Symbolen), Routing-Overlays und die
    /// Exporteinstellungen. Das Gegenstück zum Export, der dieselben Ordner schreibt. Vorhandene
    /// Dateien gleichen Namens werden ersetzt, andere bleiben; fehlende Ordner im Austausch
    /// übergehen ihren Teil. Die Stores lädt der Aufrufer danach neu.
    /// </summary>
    public static void UebernehmeEinstellungen(string ordner, ImportAuswahl auswahl,
        RoutingProfileStore profile, ExportProfileStore exportProfile)
    {
        if (auswahl.Garage)
        {
            var garageOrdner = Path.Combine(ordner, GarageOrdner);
            KopiereDateien(garageOrdner, GarageService.GarageFolder);
            KopiereDateien(Path.Combine(garageOrdner, IconsOrdner), GarageService.GarageIconsFolder);
        }

        if (auswahl.RoutingProfile)
        {
            var profilOrdner = Path.Combine(ordner, RoutingProfilesOrdner);
            KopiereDateien(profilOrdner, profile.Folder);
            KopiereDateien(Path.Combine(profilOrdner, IconsOrdner), profile.IconsFolder);
        }

        if (auswahl.Icons)
        {
            var iconsOrdner = Path.Combine(ordner, IconsOrdner);
            KopiereDateien(iconsOrdner, TdPaths.IconsFolder);
            KopiereDateien(Path.Combine(iconsOrdner, PoiIconsUnterordner), TdPaths.PoiIconsFolder);
        }

        if (auswahl.RoutingOverlays)
            KopiereDateien(Path.Combine(ordner, RoutingOverlaysOrdner), RoutingOverlayStore.Folder);

        if (auswahl.ExportEinstellungen)
        {
            var quelle = Path.Combine(ordner, ExportSettingsOrdner, ExportProfilesDatei);
            if (File.Exists(quelle))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(exportProfile.FilePath)!);
                    File.Copy(quelle, exportProfile.FilePath, true);
                }
                catch (Exception e) { DebugLog.Write($"Gesamtaustausch.UebernehmeEinstellungen: {quelle}: {e.Message}"); }
            }
        }
    }
}
