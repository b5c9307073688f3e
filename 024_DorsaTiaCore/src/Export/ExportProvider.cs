/*
 * Declares the export formats, provider types, targets and batch-export messages the GUI chooses
 * from. It also declares IExportProvider, the contract each exporter implements to write
 * ExportData to a file path.
 */
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Licensing;

namespace DorsaTia.Core.Export
{
    /// <summary>
    /// Exportformate, Ziele und Anbieter der GUI.
    /// </summary>
    public enum ExportRouteFormat
    {
        /// <summary>
        /// Undefined is -1, so default(ExportRouteFormat) is AllPoints rather than Undefined; the
        /// explicit numbers keep each member's value if others are added.
        /// </summary>
        Undefined = -1,
        AllPoints = 0,
        ViaPoints = 1,
        MaxViaPoints = 2,
        BaseCampOptimizedRoute = 3,
        BaseCampOptimizedRouteAutoRefine = 4,
        Track = 5,
        ITN = 6,
        WayPointList = 7,
        TomTomPlan = 8,
        BMWConnectedRide = 9,
        BMWConnectedRideAutoRefine = 10,
        BMWBimmerXML = 11,
        JSON = 12,
        GoogleMaps = 13,
        Scenic = 14,
        TrackAutoSplit = 15,
        BMWWptList = 16,
        BoschFlow = 17,
        DMDHubAutoRefine = 18,
        TdmGpx = 19,
    }

    public enum ExportRouteProviderType
    {
        /// <summary>
        /// Here Undefined is 0, so an unset value reads as Undefined, and the later members take 1,
        /// 2 and so on by position.
        /// </summary>
        Undefined = 0,
        TDNative,
        GarminOther,
        GarminNavigator,
        GarminXT,
        GarminXT2,
        TomTomITN,
        TomTomGPX,
        BaseCamp,
        BMWConnectedRideApp,
        BMWConnectedRideNavigator,
        BMWBimmer,
        JSON,
        GenericGPX,
        Application,
        Scenic,
        GoogleMaps,
        Track,
        BoschFlow,
        DMDHub,
        MRA,
        DorsaTiaMobile,
    }

    public enum ExportRouteTarget
    {
        /// <summary>
        /// Undefined is 0, so it is also the default here.
        /// </summary>
        Undefined = 0,
        FileSystem,
        Device,
        BaseCamp,
        InstantSharing,
        Cloud,
        Application,
        TomTomPlan,
        ScenicWebApp,
    }

    /// <summary>
    /// Meldungen des Stapel-Exports.
    /// </summary>
    public enum ExportStapelMeldung
    {
        /// <summary>
        /// Keine is 0, the default value.
        /// </summary>
        Keine,
        AnzahlExportiert,
        AnzahlExportiertNachGeraet,
        ExportAbgeschlossen,
        MitFehlernBeendet,
        Fehlgeschlagen,
    }

    /// <summary>
    /// Schnittstelle eines Exporters.
    /// </summary>
    public interface IExportProvider
    {
        string Name { get; }
        string DisplayName { get; }
        string FileExtension { get; }
        string FileFilter { get; }

        /// <summary>
        /// The token defaults to none, so callers may leave it out.
        /// </summary>
        Task ExportAsync(ExportData data, string filePath,
            CancellationToken cancellationToken = default);
    }
}
