/*
 * Wraps a POI entity as a grid row whose properties turn its nullable fields into display text.
 * They resolve icon paths for the POI's type and category and shorten long texts to 80 characters,
 * or 32 for Infos.
 */
using System.IO;
using DorsaTia.App.Helpers;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Database;

public sealed class PoiRow
{
    public PoiRow(POI poi)
    {
        Poi = poi;
    }

    public POI Poi { get; }

    public int Id => Poi.Id;

    public string GUID => Poi.GUID ?? string.Empty;

    /// <summary>
    /// Checks the file system on every read, so the flag alone is not enough: an empty or missing
    /// attachment path reports false.
    /// </summary>
    public bool HasImage => Poi.HasImage && Poi.AttachmentFullPath.Length > 0 && File.Exists(Poi.AttachmentFullPath);

    public string Name => Poi.Name ?? string.Empty;

    public string HashTags => DatabaseRowFormat.MaxFirstChars(Poi.HashTags, 80);

    /// <summary>
    /// A POI without a type passes null to ResolveIconPath.
    /// </summary>
    public string TypeIconPath => PoiIcons.ResolveIconPath(Poi.POIType?.ThumbnailName);

    public string TypeName => Poi.POIType?.Name ?? string.Empty;

    public string CategoryIconPath => PoiIcons.ResolveIconPath(Poi.POICategory?.ThumbnailName);

    public string CategoryName => Poi.POICategory?.Name ?? string.Empty;

    public string Phone => Poi.Phone ?? string.Empty;

    public string Address => Poi.Address ?? string.Empty;

    public string Latitude => DatabaseRowFormat.Fixed5(Poi.Latitude);

    public string Longitude => DatabaseRowFormat.Fixed5(Poi.Longitude);

    /// <summary>
    /// Shows one decimal, with no unit conversion or unit label, unlike the heights in GpxItemRow.
    /// </summary>
    public string Elevation => DatabaseRowFormat.Fixed1(Poi.Elevation);

    public string Rating => DatabaseRowFormat.Stars(Poi.Rating);

    public string Description => DatabaseRowFormat.MaxFirstChars(Poi.Description, 80);

    public string Comment => DatabaseRowFormat.MaxFirstChars(Poi.Comment, 80);

    public string Infos => DatabaseRowFormat.MaxFirstChars(Poi.Infos, 32);
}
