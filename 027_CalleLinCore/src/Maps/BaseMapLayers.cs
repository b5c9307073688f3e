/*
 * Maps each base map mode to its raw tile URI template, whose {z}, {x} and {y} placeholders are
 * filled in later.
 */
namespace CalleLin.Core.Maps;

/// <summary>
/// URI-Templates für die Basiskarten-Layer.
/// </summary>
public static class BaseMapLayers
{
    /// <summary>
    /// A mode without an arm yields an empty string, and MapApiKeys.BuildTileUrl hands that back as
    /// empty. The World template puts {y} before {x}, the Azure templates pass the tile coordinates
    /// as query parameters, and only GoogleRoad has a {culture} placeholder.
    /// </summary>
    public static string GetRawUriFormat(BaseMapModeEnum mode) => mode switch
    {
        BaseMapModeEnum.OpenStreetMap => "https://a.tile.openstreetmap.de/{z}/{x}/{y}.png",
        BaseMapModeEnum.GoogleRoad => "https://tileservice.example/tiles/gr/{culture}/{z}/{x}/{y}",
        BaseMapModeEnum.HereRoad => "https://image.maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8",
        BaseMapModeEnum.HereStandard => "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8",
        BaseMapModeEnum.HereSatellite => "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/jpeg?&style=satellite.day",
        BaseMapModeEnum.AzureRoad => "https://atlas.microsoft.com/map/tile/png?api-version=1.0&layer=basic&style=main&zoom={z}&x={x}&y={y}",
        BaseMapModeEnum.AzureSatellite => "https://atlas.microsoft.com/map/imagery/png?api-version=1.0&style=satellite&zoom={z}&x={x}&y={y}",
        BaseMapModeEnum.World => "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}",
        _ => string.Empty
    };
}
