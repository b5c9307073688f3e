/*
 * Wraps a GPX track entity as a read-only grid row whose properties are recomputed from the entity
 * on every read. Distances, speeds and heights are converted through Einheiten into the chosen
 * unit and suffixed with its unit label, while coordinates keep five decimals. Long texts are cut
 * to 80 characters. Difficulty appears as a string of 0 to 5 filled stars next to a fixed
 * five-glyph empty string.
 */
using System.Globalization;
using DorsaTia.Core.Helpers;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Database;

public sealed class GpxItemRow
{
    public GpxItemRow(GpxItemEntity item)
    {
        Item = item;
    }

    public GpxItemEntity Item { get; }

    public int Id => Item.Id;

    /// <summary>
    /// A null difficulty counts as 0; out-of-range values are clamped, so 8 gives five filled
    /// stars.
    /// </summary>
    public int KakimeterLevel => Math.Clamp(Item.Difficulty.GetValueOrDefault(), 0, 5);

    public string KakimeterFilled => new(DatabaseRowFormat.StarFilled, KakimeterLevel);

    /// <summary>
    /// Always five empty glyphs, whatever the level.
    /// </summary>
    public string KakimeterEmpty => new(DatabaseRowFormat.StarEmpty, 5);

    public string Name => Item.Name ?? string.Empty;

    public string HashTags => DatabaseRowFormat.MaxFirstChars(Item.HashTags, 80);

    public string Start => DatabaseRowFormat.Date(Item.Start);

    public string End => DatabaseRowFormat.Date(Item.End);

    public string Duration => DatabaseRowFormat.Duration(Item.Duration);

    /// <summary>
    /// The conversion runs only when a distance exists, so a missing distance stays empty instead
    /// of showing a converted zero.
    /// </summary>
    public string Distance => DatabaseRowFormat.Unit(
        Item.Distance.HasValue ? Einheiten.DistanzWert(Item.Distance.GetValueOrDefault()) : null,
        Einheiten.DistanzEinheit);

    public string Vmax => DatabaseRowFormat.Unit(
        Item.TopSpeed.HasValue ? Einheiten.TempoWert(Item.TopSpeed.GetValueOrDefault()) : null,
        Einheiten.TempoEinheit);

    public string Vavg => DatabaseRowFormat.Unit(
        Item.AverageSpeed.HasValue ? Einheiten.TempoWert(Item.AverageSpeed.GetValueOrDefault()) : null,
        Einheiten.TempoEinheit);

    public string Curves => DatabaseRowFormat.Number(Item.Curves);

    /// <summary>
    /// The value is shown unconverted with a percent sign and rounded to a whole number.
    /// </summary>
    public string Curviness => DatabaseRowFormat.Unit(Item.Curviness, "%");

    public string Difficulty => Item.DifficultyDisplayText ?? string.Empty;

    public string Elevation => DatabaseRowFormat.Hoehe(Item.ElevationMax);

    public string Total => DatabaseRowFormat.Hoehe(Item.ElevationDeltaTotal);

    public string Up => DatabaseRowFormat.Hoehe(Item.ElevationDeltaUp);

    public string Down => DatabaseRowFormat.Hoehe(Item.ElevationDeltaDown);

    public string StartLat => DatabaseRowFormat.Fixed5(Item.StartLatitude);

    public string StartLon => DatabaseRowFormat.Fixed5(Item.StartLongitude);

    public string EndLat => DatabaseRowFormat.Fixed5(Item.EndLatitude);

    public string EndLon => DatabaseRowFormat.Fixed5(Item.EndLongitude);

    /// <summary>
    /// This uses the current culture, not the fixed en-US culture the formatting helpers use.
    /// </summary>
    public string Points => Item.PointCount?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

    public string Rating => DatabaseRowFormat.Stars(Item.Rating);

    public string Description => DatabaseRowFormat.MaxFirstChars(Item.Description, 80);
}
