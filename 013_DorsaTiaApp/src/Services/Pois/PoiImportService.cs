/*
 * Turns a PoiImportItem into a stored POI row. Import first applies the dialog's hashtag options
 * and then picks the target: a near-identical POI when duplicates are skipped, else the row with
 * the item's GUID, else a new row. Fill copies the fields and resolves type and category.
 * SaveImage runs before Update or Insert, so the image's attachment name is part of the written
 * row.
 */
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Completes a <see cref="PoiImportItem"/> (category / type / hashtags) and maps it onto
/// a <see cref="POI"/> row. Existing rows are found by their <c>GUID</c>.
/// </summary>
public static class PoiImportService
{
    /// <summary>
    /// WasUpdate is true when an existing row, from a duplicate or GUID match, was overwritten, and
    /// false for an insert.
    /// </summary>
    public sealed record ImportResult(POI Poi, bool WasUpdate);

    /// <summary>Adds the filename / custom hashtags selected in the dialog.</summary>
    public static void ApplyHashtagOptions(PoiImportItem item, PoiImportOptions options)
    {
        var tags = new List<string>();
        if (options.CopyFilenameToHashtags && !string.IsNullOrEmpty(item.SourceFile))
        {
            // Spaces and '#' are stripped so the file name forms one tag; for example, 'Old Town
            // #2.gpx' gives '#OldTown2'.
            var name = Path.GetFileNameWithoutExtension(item.SourceFile).Replace(" ", "").Replace("#", "");
            if (name.Length > 0)
            {
                tags.Add("#" + name);
            }
        }
        if (!string.IsNullOrWhiteSpace(options.CustomHashtags))
        {
            tags.AddRange(HashTagHelper.Parse(options.CustomHashtags));
        }

        if (tags.Count > 0)
        {
            item.HashTags = HashTagHelper.Add(item.HashTags, tags);
        }
        else if (!string.IsNullOrWhiteSpace(item.HashTags))
        {
            item.HashTags = HashTagHelper.Normalize(item.HashTags);
        }
    }

    /// <summary>
    /// The query narrows candidates to the item's name. The first candidate is returned whose
    /// address and description match ordinally, with null counted as empty, and whose latitude and
    /// longitude each lie within 0.0001 degrees of the item's. Rows without coordinates never
    /// match.
    /// </summary>
    public static POI? FindSimilar(TdDatabase db, PoiImportItem item) =>
        db.Pois.Query(
                "Name=@n",
                new Dictionary<string, object?> { ["@n"] = item.Name ?? string.Empty },
                "Name COLLATE NOCASE")
            .FirstOrDefault(p =>
                string.Equals(p.Address ?? string.Empty, item.Address ?? string.Empty, StringComparison.Ordinal)
                && string.Equals(p.Description ?? string.Empty, item.Description ?? string.Empty, StringComparison.Ordinal)
                && p.Latitude.HasValue && p.Longitude.HasValue
                && Math.Abs(p.Latitude.Value - item.Latitude) < 0.0001
                && Math.Abs(p.Longitude.Value - item.Longitude) < 0.0001);

    /// <summary>
    /// Matches the POI to its category and type (created on demand), optionally skips a
    /// duplicate and stores/updates the row, then saves any pending UI image. Returns null
    /// when the item has no usable position.
    /// </summary>
    public static ImportResult? Import(TdDatabase db, PoiImportItem item, PoiImportOptions options)
    {
        if (!item.HasLocation)
        {
            return null;
        }

        ApplyHashtagOptions(item, options);

        // Only when SkipDuplicates is set is a FindSimilar match looked up, and that row is
        // overwritten with the item's data instead of a second row being added.
        var existing = options.SkipDuplicates ? FindSimilar(db, item) : null;
        if (existing != null)
        {
            // The item adopts the matched row's GUID and keeps its own only when the row's GUID is
            // null.
            item.Guid = existing.GUID ?? item.Guid;
            Fill(db, existing, item, options);
            SaveImage(item, existing);
            db.Pois.Update(existing);
            return new ImportResult(existing, WasUpdate: true);
        }

        var byGuid = string.IsNullOrEmpty(item.Guid) ? null : db.Pois.GetByGuid(item.Guid);
        if (byGuid != null)
        {
            Fill(db, byGuid, item, options);
            SaveImage(item, byGuid);
            db.Pois.Update(byGuid);
            return new ImportResult(byGuid, WasUpdate: true);
        }

        var poi = new POI
        {
            GUID = string.IsNullOrEmpty(item.Guid) ? Guid.NewGuid().ToString() : item.Guid
        };
        Fill(db, poi, item, options);
        SaveImage(item, poi);
        db.Pois.Insert(poi);
        return new ImportResult(poi, WasUpdate: false);
    }

    private static void Fill(TdDatabase db, POI poi, PoiImportItem item, PoiImportOptions options)
    {
        poi.Name = item.Name;
        poi.Description = item.Description;
        poi.Comment = item.Comment;
        poi.Latitude = item.Latitude;
        poi.Longitude = item.Longitude;
        poi.Elevation = item.Elevation;
        poi.Address = item.Address;
        poi.WebSite = item.WebSite;
        poi.Phone = item.Phone;
        poi.HashTags = item.HashTags;
        poi.Source = item.Source;

        // Only the file name of a picked image is stored.
        if (!string.IsNullOrEmpty(item.Attachment))
        {
            poi.Attachment = Path.GetFileName(item.Attachment);
        }

        // Item values win over the dialog defaults, and blank values are skipped. The category
        // falls back further to the source file name, so 'Alps.gpx' with nothing else set files
        // the POI under 'Alps'.
        var typeName = FirstNonEmpty(item.TypeName, options.DefaultTypeName);
        var categoryName = FirstNonEmpty(item.CategoryName, options.DefaultCategoryName,
            !string.IsNullOrEmpty(item.SourceFile) ? Path.GetFileNameWithoutExtension(item.SourceFile) : null);

        // A blank name leaves the type or category untouched, which on an update keeps the row's
        // existing assignment.
        if (!string.IsNullOrWhiteSpace(typeName))
        {
            poi.POIType = db.PoiTypes.GetOrAdd(typeName.Trim());
            poi.POITypeId = poi.POIType.Id;
        }
        if (!string.IsNullOrWhiteSpace(categoryName))
        {
            poi.POICategory = db.PoiCategories.GetOrAdd(categoryName.Trim());
            poi.POICategoryId = poi.POICategory.Id;
        }
    }

    /// <summary>
    /// Writes the item's UI image to the POI images folder under a GUID-based name and points
    /// <see cref="POI.Attachment"/> at it. No-op when there is no image or one is already set.
    /// </summary>
    private static void SaveImage(PoiImportItem item, POI poi)
    {
        // An existing Attachment wins, including the file name Fill just copied from
        // item.Attachment, so a picked file beats the UI image.
        if (item.ImageJpeg == null || item.ImageJpeg.Length == 0 || !string.IsNullOrEmpty(poi.Attachment))
        {
            return;
        }
        try
        {
            var attachmentName = DatabaseFileHelper.NewAttachmentName(poi.GUID ?? Guid.NewGuid().ToString(), ".jpg");
            var target = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), attachmentName);
            File.WriteAllBytes(target, item.ImageJpeg);
            poi.Attachment = attachmentName;
            item.Attachment = attachmentName;
            // Clearing the bytes and setting item.Attachment means a repeated Import of the same
            // item reuses the written file instead of writing it again.
            item.ImageJpeg = null;
        }
        catch (Exception e)
        {
            // A failed write is only logged, and the POI is still stored with its Attachment
            // unchanged.
            DebugLog.Write("PoiImportService.SaveImage failed for '" + item.Name + "': " + e.Message);
        }
    }

    /// <summary>
    /// Returns the first value that is not null, empty or whitespace, or null when all values are
    /// blank.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}
