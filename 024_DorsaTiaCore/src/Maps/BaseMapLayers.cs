using DorsaTia.Core.Models;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Statische Tabellen zu den Hintergrund-Ebenen – kein Zugriff auf Karten-
/// Einstellungen oder Oberfläche, daher offline einzeln prüfbar.
/// </summary>
public static class BaseMapLayers
{
    /// <summary>Rohadresse der Umschrift-Ebene.</summary>
    public const string LabelsUriFormat = "http://ecn.t2.tiles.virtualearth.net/tiles/ho{quadkey}?g=671&mkt=en-US";

    /// <summary>Rohadresse des Kartenbilds zum Basis-Kartenmodus.</summary>
    /// <returns>Die Rohadresse; `string.Empty` für einen Modus ohne Bildfeld.</returns>
    public static string GetRawUriFormat(BaseMapModeEnum mode) => mode switch
    {
        BaseMapModeEnum.OpenStreetMap => "https://a.tile.openstreetmap.de/{z}/{x}/{y}.png",

        BaseMapModeEnum.GoogleRoad => "https://tdtileservice.example/tiles/gr/{culture}/{z}/{x}/{y}",

        BaseMapModeEnum.HereRoad => "https://image.maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8",
        BaseMapModeEnum.HereStandard => "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8",
        BaseMapModeEnum.HereSatellite => "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/jpeg?&style=satellite.day",

        BaseMapModeEnum.AzureRoad => "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.base.road&zoom={z}&x={x}&y={y}&tileSize=256",
        BaseMapModeEnum.AzureSatellite => "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}",

        BaseMapModeEnum.World => "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}",
        BaseMapModeEnum.Ocean => "https://services.arcgisonline.com/ArcGIS/rest/services/Ocean/World_Ocean_Base/MapServer/tile/{z}/{y}/{x}",
        BaseMapModeEnum.HillShading => "https://server.arcgisonline.com/ArcGIS/rest/services/Canvas/World_Light_Gray_Base/MapServer/tile/{z}/{y}/{x}.jpg",

        BaseMapModeEnum.Dark => "https://tdtileservice.example/open/dark/{z}/{x}/{y}",
        BaseMapModeEnum.WaterColor => "https://tiles.stadiamaps.com/tiles/stamen_watercolor/{z}/{x}/{y}.jpg",

        _ => string.Empty
    };

    /// <summary>
    /// Die erlaubte Ebene: Pro-Ebenen fallen ohne Freischaltung auf World zurück.
    /// </summary>
    public static BaseMapModeEnum GetAllowed(BaseMapModeEnum mode, bool isPro) => mode is >= BaseMapModeEnum.AzureRoad and <= BaseMapModeEnum.AzureSatellite
        ? (isPro ? mode : BaseMapModeEnum.World)
        : mode;
}
