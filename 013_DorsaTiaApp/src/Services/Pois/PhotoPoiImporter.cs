using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Imports photos as points of interest.
///
/// For each selected image file: read the EXIF GPS tag, and skip files without one. Geotagged
/// photos get a POI whose coordinates come from GPS and which is typed "Photo" with the
/// filename as its name. Each POI also stores the photo's EXIF summary and a copy of the image
/// in the POI attachment folder, linked via the POI's Attachment setting. Photos that a
/// previous import already created a POI for are skipped.
/// </summary>
public static class PhotoPoiImporter
{
    /// <summary>
    /// Optional: ermittelt zu Koordinaten eine Adresse für den importierten POI.
    /// </summary>
    public static Func<double, double, CancellationToken, Task<string>>? ReverseGeocoder { get; set; }

    /// <summary>
    /// File types accepted as photos.
    /// </summary>
    public static readonly string[] SupportedExtensions = { ".jpg", ".jpeg", ".heic" };

    /// <summary>
    /// A new options object on every call, so one import cannot change the settings of another.
    /// </summary>
    private static PoiImportOptions MakeOptions() => new()
    {
        SkipDuplicates = true,
        CopyFilenameToHashtags = false,
        DefaultTypeName = "Photo",
        DefaultCategoryName = null,
    };

    /// <summary>Resolves the database import should write to (defaults to the app database).</summary>
    public static Func<TdDatabase> DatabaseSource { get; set; } = OpenDefaultDatabase;

    /// <summary>
    /// Imports the given photo files as POIs. Returns the number of POIs created.
    /// </summary>
    public static async Task<int> ReadPhotosAsync(IReadOnlyList<string> dateien,
        IProgress<string>? fortschritt = null, CancellationToken abbruch = default)
    {
        if (dateien == null || dateien.Count == 0) return 0;
        fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotoImportTitle", dateien.Count));

        // One database instance serves the whole batch.
        var db = DatabaseSource();
        var options = MakeOptions();
        var imported = 0;

        foreach (var filename in dateien)
        {
            // A cancel stops between files; the files already imported stay in the database and
            // are counted.
            if (abbruch.IsCancellationRequested) break;
            fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotoReading", Path.GetFileName(filename)));

            try
            {
                if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
                {
                    fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotoFileMissing", filename));
                    continue;
                }
                var metadata = ImageMetadataReader.ReadMetadata(filename);
                var gps = metadata.OfType<GpsDirectory>().FirstOrDefault()?.GetGeoLocation();
                // A 0,0 position counts as no GPS fix and the file is skipped.
                if (gps == null || gps.IsZero)
                {
                    fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotoNoGps", Path.GetFileName(filename)));
                    continue; // no GPS metadata -> not importable
                }

                // The EXIF summary is taken from metadata already read, so the file is opened only
                // once.
                var exif = FormatExifInfo(metadata);

                var item = new PoiImportItem
                {
                    Name = Path.GetFileName(filename),
                    Latitude = gps.Latitude,
                    Longitude = gps.Longitude,
                    TypeName = "Photo",
                    SourceFile = filename,
                };

                // Adresse nachschlagen, falls ein Dienst dafür eingestellt ist.
                if (ReverseGeocoder != null)
                {
                    try
                    {
                        // The address lookup is optional: a failure is logged and the POI is still
                        // imported without an address.
                        item.Address = await ReverseGeocoder(item.Latitude, item.Longitude, abbruch)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Write("PhotoPoiImporter: Rueckwaertssuche fehlgeschlagen: " + ex.Message);
                    }
                }

                // Skip photos that were already imported.
                var existing = PoiImportService.FindSimilar(db, item);
                // Duplicate photos are skipped without a progress message and do not count as
                // imported.
                if (existing != null) continue; // already imported

                var result = PoiImportService.Import(db, item, options);
                if (result == null) continue;
                var poi = result.Poi;

                // Copy the image into the POI folder and link it.
                poi.OriginalPathname = Path.GetFileName(filename);
                poi.ExifInfo = exif;
                // The copy is named after the POI's GUID; if copying fails the POI is kept without
                // an attachment.
                var saved = CopyPhotoToPoiFolder(filename, poi.GUID);
                if (saved != null) poi.Attachment = saved;
                db.Pois.Update(poi);
                imported++;
            }
            catch (Exception ex)
            {
                // A failure in one file is logged and reported, and the loop goes on with the next
                // file.
                DebugLog.Write($"PhotoPoiImporter.ReadPhotosAsync failed for '{filename}': {ex}");
                fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotoFailed", Path.GetFileName(filename), ex.Message));
            }
        }

        fortschritt?.Report(DorsaTia.App.Localization.Loc.Instance.Format("Imp_PhotosImported", imported));
        return imported;
    }

    /// <summary>
    /// Reads a photo's EXIF camera info (lens model, exposure, ISO, aperture, time zone, creation
    /// time) as one formatted string — or null if the file cannot be read.
    /// </summary>
    public static string? TryGetFormattedExifInfo(string filename)
    {
        try
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;
            return FormatExifInfo(ImageMetadataReader.ReadMetadata(filename));
        }
        catch (Exception ex)
        {
            DebugLog.Write("PhotoPoiImporter.TryGetFormattedExifInfo failed: " + ex.Message);
            return null;
        }
    }

    private static string FormatExifInfo(IReadOnlyList<MetadataExtractor.Directory> metadata)
    {
        var exifSubIfd = metadata.OfType<ExifSubIfdDirectory>().FirstOrDefault();
        var ifd0 = metadata.OfType<ExifIfd0Directory>().FirstOrDefault();

        // Ausgewählte EXIF-Angaben
        var model = Tag(exifSubIfd, "Lens Model");
        var exposure = Tag(exifSubIfd, "Exposure Time");
        var iso = Tag(exifSubIfd, "ISO Speed Ratings");
        var aperture = Tag(exifSubIfd, "Aperture Value");
        var timeZone = Tag(exifSubIfd, "Time Zone");
        var created = Tag(ifd0, "Date/Time");

        var info = string.Empty;
        if (!string.IsNullOrEmpty(model)) info += $"Model={model} ";
        if (!string.IsNullOrEmpty(exposure)) info += $"Exposure={exposure} ";
        if (!string.IsNullOrEmpty(iso)) info += $"ISO={iso} ";
        if (!string.IsNullOrEmpty(aperture)) info += $"Aperture={aperture} ";
        if (!string.IsNullOrEmpty(timeZone)) info += $"Timezone={timeZone} ";
        if (!string.IsNullOrEmpty(created)) info += $"Created={created} ";
        // Example: model "X" and ISO "100" give "Model=X ISO=100"; with no known tags the result
        // is an empty string.
        return info.Trim();
    }

    private static string? Tag(MetadataExtractor.Directory? directory, string name)
        => directory?.Tags.FirstOrDefault(t => t.HasName && t.Name == name)?.Description;

    /// <summary>
    /// Copies the photo into the POI folder under a name derived from the POI GUID,
    /// returning the stored filename, or null on failure.
    /// </summary>
    private static string? CopyPhotoToPoiFolder(string source, string guid)
    {
        try
        {
            var ext = Path.GetExtension(source);
            var name = DatabaseFileHelper.NewAttachmentName(guid ?? Guid.NewGuid().ToString(), ext);
            var dest = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), name);
            // Overwriting replaces an older file with the same derived name instead of failing the
            // import.
            File.Copy(source, dest, overwrite: true);
            return name;
        }
        catch (Exception ex)
        {
            DebugLog.Write("PhotoPoiImporter: Bild '" + source + "' konnte nicht abgelegt werden: " + ex.Message);
            return null;
        }
    }

    private static TdDatabase OpenDefaultDatabase()
    {
        // The default database is created if needed, so a first-time import has tables to write
        // to.
        var db = new TdDatabase(null);
        db.EnsureCreated();
        return db;
    }
}
