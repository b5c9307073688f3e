using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using DorsaTia.App.Helpers;
using DorsaTia.Core.Gpx;
using DorsaTia.Data.Entities;
using DorsaTia.GPIWriterReader;

namespace DorsaTia.App.Services.Pois
{
    public static class PoiExportService
    {
        /// <summary>
        /// Prepended to a GPI filename when a tour guide export is asked for and the stem does not
        /// already contain "TourGuide".
        /// </summary>
        public const string TourGuideFilenamePrefix = "TourGuide ";
        /// <summary>
        /// Used as the proximity radius for tour guide points when no alarm distance is set, since
        /// a tour guide alert needs a radius.
        /// </summary>
        public const int TourGuideDefaultRadiusMeters = 500;
        public const string NoCategoryName = "Undefined";

        /// <summary>
        /// Make a category name safe to use inside a filename.
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            // Null and whitespace-only names end up empty here and fall back to NoCategoryName
            // below, so the result is never an empty filename.
            var result = (name ?? string.Empty).Trim();
            foreach (var invalid in Path.GetInvalidFileNameChars())
            result = result.Replace(invalid, '_');
            return result.Length == 0 ? NoCategoryName : result;
        }

        /// <summary>
        /// Pure filename builder for a GPX / ASC / CSV export.
        /// There are two filename modes:
        /// - simple filenames: category name only
        /// - default: category name with date prefix
        /// </summary>
        public static string BuildExportFileName(string exportDirectory, string categoryName, bool simpleFilenames, DateTime date, string extension)
        {
            var safe = SanitizeFileName(categoryName);
            // The date prefix uses the invariant culture and dots, so 2024-03-05 with category
            // "Cafe" gives "2024.03.05-POI-Export-[Cafe]" on any locale.
            var name = (simpleFilenames ? safe : string.Format(CultureInfo.InvariantCulture, "{0:yyyy.MM.dd}-POI-Export-[{1}]", date, safe))
                       + (extension.StartsWith('.') ? extension : "." + extension);
            return string.IsNullOrEmpty(exportDirectory) ? name : Path.Combine(exportDirectory, name);
        }

        /// <summary>
        /// Pure filename builder for a GPI export
        /// </summary>
        public static string BuildGpiFileName(string exportDirectory, string categoryName, bool simpleFilenames, bool tourGuide, DateTime date)
        {
            // Unlike BuildExportFileName, the name is not sanitized here; callers pass an already
            // sanitized category name.
            var safeTitle = categoryName ?? string.Empty;
            var stem = simpleFilenames ? safeTitle : string.Format(CultureInfo.InvariantCulture, "{0:yyyy.MM.dd}-POI-Export-[{1}]", date, safeTitle);
            // The ordinal check keeps the prefix from being added twice when the category name
            // already contains "TourGuide".
            if (tourGuide && stem.IndexOf("TourGuide", StringComparison.Ordinal) < 0)
                stem = TourGuideFilenamePrefix + stem;
            var name = stem + ".gpi";
            return string.IsNullOrEmpty(exportDirectory) ? name : Path.Combine(exportDirectory, name);
        }

        /// <summary>
        /// Returns the path unchanged when it is free, otherwise the first free "name (n)" variant.
        /// </summary>
        public static string GetUniqueFilename(string path)
        {
            if (!File.Exists(path)) return path;
            var dir = Path.GetDirectoryName(path) ?? string.Empty;
            var stem = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            // Numbering starts at 2, so "a.csv" becomes "a (2).csv" then "a (3).csv"; after 9998
            // tries the taken path comes back unchanged.
            for (var i = 2; i < 10000; i++)
            {
                var candidate = Path.Combine(dir, $"{stem} ({i}){ext}");
                if (!File.Exists(candidate)) return candidate;
            }
            return path; // give up rather than loop forever
        }

        /// <summary>
        /// Decide which warning sound file to embed.
        /// </summary>
        public static string? ChooseWarningSoundFile(string? configured, bool tourGuide, Func<string, bool> exists)
        {
            // Only a tour guide export may swap the sound; otherwise the configured value,
            // including null or empty, comes back as is.
            if (string.IsNullOrEmpty(configured) || !tourGuide) return configured;

            var ext = Path.GetExtension(configured);
            if (string.IsNullOrEmpty(ext) || !ext.Equals(".wav", StringComparison.OrdinalIgnoreCase))
                return configured;

            // A WAV is replaced by the MP3 of the same name in the same folder, but only when that
            // MP3 exists; "alert.wav" becomes "alert.mp3".
            var mp3 = Path.ChangeExtension(configured, ".mp3");
            return exists(mp3) ? mp3 : configured;
        }

        /// <summary>The category a POI belongs to, or <c>Undefined</c> when it has none.</summary>
        public static string CategoryNameOf(POI poi)
        {
            return !string.IsNullOrWhiteSpace(poi.POICategory?.Name) ? poi.POICategory.Name : NoCategoryName;
        }

        /// <summary>Writes one GPX file of waypoints for the given POIs.</summary>
        public static void ExportGpx(IReadOnlyList<POI> pois, string file, PoiExportOptions options)
        {
            // The directory is created first because File.Create fails when the folder does not
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            using var stream = File.Create(file);
            using var gpx = new GpxWriter(stream);
            foreach (var poi in pois)
            {
                if (!poi.HasLocation) continue;
                var wp = GpxPoiMapper.ToWayPoint(poi, includeTdExtensions: true, garminStyleDescription: options.GarminStyleDescription);
                // A zero or negative alarm distance leaves the waypoint's proximity as the mapper
                // set it.
                if (options.AlarmDistanceMeters > 0)
                    wp.Proximity = options.AlarmDistanceMeters;
                if (options.IconSize > 0)
                {
                    // in GPX the <sym> element names the icon, without an extension
                    var icon = PoiIcons.GetIconFileName(poi.POICategory, poi.POIType);
                    wp.Symbol = Path.GetFileNameWithoutExtension(icon);
                }
                else wp.Symbol = null;
                gpx.WriteWayPoint(wp);
            }
        }

        /// <summary>Writes one ASC (Ascii) file of waypoints for the given POIs.</summary>
        public static void ExportAsc(IReadOnlyList<POI> pois, string file)
        {
            // An empty list or no path writes nothing, so no empty file is left behind for the
            // caller to count.
            if (pois.Count == 0 || string.IsNullOrEmpty(file)) return;

            // The 1252 code page used below is only available after this registration.
            GpiEncodings.Ensure();
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);

            var lines = new List<string>();
            foreach (var poi in pois)
            {
                if (!poi.HasLocation)
                    continue;
                // The "0,0" part of the format adds invariant thousands separators, so 12345.6
                // prints as "12,345.60000".
                lines.Add($"{poi.Longitude!.Value.ToString("0,0.00000", CultureInfo.InvariantCulture)}, {poi.Latitude!.Value.ToString("0,0.00000", CultureInfo.InvariantCulture)}, " + $"\"{poi.Name}\"");
            }
            // The old file is deleted first, so an export never leaves stale lines from a longer
            // earlier run.
            if (File.Exists(file))
                File.Delete(file);
            File.WriteAllLines(file, lines, Encoding.GetEncoding(1252));
        }

        /// <summary>Writes one CSV file of waypoints for the given POIs.</summary>
        public static void ExportCsv(IReadOnlyList<POI> pois, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            var sb = new StringBuilder();
            sb.AppendLine("No,Latitude,Longitude,Name,Description,Symbol,City");
            var number = 1;
            foreach (var poi in pois)
            {
                if (!poi.HasLocation) continue;
                // Rows are numbered from 1 and count only points with a location, so numbers have
                // no gaps.
                sb.AppendLine($"{number++},{poi.Latitude!.Value.ToString("0.00000", CultureInfo.InvariantCulture)},{poi.Longitude!.Value.ToString("0.00000", CultureInfo.InvariantCulture)},\"{Csv(poi.Name)}\",\"{Csv(poi.Description)}\",\"Waypoint\",\"{Csv(poi.Address)}\"");
            }
            // UTF-8 without a byte order mark, so the first header field reads as "No" and not
            // with a BOM prefix.
            File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
        }

        private static string Csv(string? s)
        {
            // Quotes are doubled and line breaks turned into spaces so each value stays one quoted
            // field on one row.
            return (s ?? string.Empty).Replace("\"", "\"\"").Replace("\r\n", " ").Replace('\n', ' ');
        }

        /// <summary>
        /// Writes one GPI file of waypoints for the given category.
        /// In GPI the category is an <see cref="GpiCategory"/> grouping several points.
        /// </summary>
        public static string? ExportGpi(string categoryName, IReadOnlyList<POI> pois, string file, PoiExportOptions options)
        {
            if (pois.Count == 0 || string.IsNullOrEmpty(file)) return null;
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            GpiEncodings.Ensure(); // the Windows-1252 code page, registered once

            // The code page must match the Windows-1252 encoding registered below; points are
            // written in blocks of 128.
            var gpiFile = new GpiFile { FileName = Path.GetFileName(file), CodePage = 1252, WaypointsPerBlock = 128 };

            var category = new GpiCategory(categoryName);
            gpiFile.Categories.Add(category);

            // One small icon, cut from the first category thumbnail found, with the generic POI icon as fallback.
            // When a category icon is found, points carry no type icon of their own.
            var thumbnailCategory = pois.Select(p => p.POICategory)
                                        .FirstOrDefault(c => c?.HasThumbnailName ?? false);
            // A null path is passed when no category has a thumbnail; the fallback icon then takes
            // over.
            var catIcon = GpiBitmapEncoder.FromImageFile(thumbnailCategory != null ? PoiIcons.ResolveIconPath(thumbnailCategory.ThumbnailName) : null, 24);
            var catIconBmpFallback = GpiBitmapEncoder.FromImageFile(PoiIcons.ResolveIconPath("POI.png"), 24);
            category.BitmapBmp = catIcon ?? catIconBmpFallback;

            // The sound is read once and shared by every point's alert instead of reading the file
            // per point.
            var warningSound = ReadWarningSound(options.WarningSoundFile, options.TourGuide);

            // Keyed case-insensitively so type thumbnails differing only in case are decoded once.
            var typeIconCache = new Dictionary<string, byte[]?>(StringComparer.OrdinalIgnoreCase);
            foreach (var poi in pois)
            {
                if (!poi.HasLocation) continue;

                var point = new GpiPoint
                {
                    Latitude = poi.Latitude!.Value,
                    Longitude = poi.Longitude!.Value,
                    Name = poi.Name, PhoneNumber = poi.Phone,
                    BitmapBmp = catIcon != null ? null : TypeIcon(poi.POIType, typeIconCache),
                    ImageJpeg = ReadPointImage(poi),
                    Description = string.IsNullOrWhiteSpace(poi.Description) ? null : poi.Description,
                    Comment = GpiMetadata.Compose(poi.Comment, poi.HashTags, poi.POIType?.Name, poi.WebSite)
                };

                if (!string.IsNullOrWhiteSpace(poi.Address))
                    point.Address = new GpiAddress { Street = poi.Address };

                var radius = options.AlarmDistanceMeters;
                // Tour guide alerts always get a radius; a standard export with no distance gets
                // no alert at all.
                if (options.TourGuide && radius <= 0)
                    radius = TourGuideDefaultRadiusMeters;
                if (radius > 0)
                {
                    point.Alert = new GpiAlert
                    {
                        ProximityMeters = radius,
                        AlertType = options.TourGuide ? GpiAlertType.TourGuide : GpiAlertType.Proximity,
                    };
                    if (warningSound != null)
                        point.Alert.CustomSound = warningSound;
                }
                // A tour guide point with no description and no photo shows its address instead,
                // so there is still something to present.
                if (options.TourGuide && string.IsNullOrWhiteSpace(point.Description) && point.ImageJpeg == null && !string.IsNullOrWhiteSpace(poi.Address))
                    point.Description = poi.Address;

                category.Points.Add(point);
            }

            // When every point lacked a location, no file is written and null tells the caller
            // nothing was created.
            if (category.Points.Count == 0) return null;
            GpiWriter.WriteFile(gpiFile, file);
            // Success is judged by the file being on disk after the write, not by the writer's own
            // return.
            return File.Exists(file) ? file : null;
        }

        /// <summary>The embedded type icon for a POI type, cut from its 24x24 thumbnail; cached per type.</summary>
        private static byte[]? TypeIcon(POIType? type, Dictionary<string, byte[]?> cache)
        {
            if (type == null || !type.HasThumbnailName) return null;
            // A failed decode is cached as null too, so a broken thumbnail is not read again per
            // point.
            if (cache.TryGetValue(type.ThumbnailName, out var cached)) return cached;
            var png = GpiBitmapEncoder.FromImageFile(DorsaTia.App.Helpers.PoiIcons.ResolveIconPath(type.ThumbnailName), 24);
            cache[type.ThumbnailName] = png;
            return png;
        }

        /// <summary>
        /// Reads a POI's attached photo down to a small JPEG for the GPI point.
        /// <para/>
        /// The image is decoded with SkiaSharp and resized: a GPI file carries one small
        /// thumbnail, never the photo at full size. A missing or unreadable image is not an
        /// error — the waypoint simply goes out without one.
        /// </summary>
        public static byte[]? ReadPointImage(POI poi)
        {
            try
            {
                if (!poi.HasImage) return null;
                var path = poi.AttachmentFullPath;
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;

                using var source = SkiaSharp.SKBitmap.Decode(path);
                if (source == null) return null;

                // Never enlarge, and keep the photo's own shape: a tour guide point gets one
                // compact thumbnail, not the full-size photograph.
                const int maxWidth = 600;
                const int maxHeight = 400;
                // Scale is capped at 1.0 so small photos are never enlarged; a 1200x600 photo gets
                // min(0.5, 0.667) = 0.5 and becomes 600x300.
                var scale = Math.Min(1.0, Math.Min(maxWidth / (double)source.Width, maxHeight / (double)source.Height));
                // Rounding can reach zero on very thin images; Max keeps each side at least one
                // pixel.
                var width = Math.Max(1, (int)Math.Round(source.Width * scale));
                var height = Math.Max(1, (int)Math.Round(source.Height * scale));

                // Unscaled photos are still copied so both branches give a bitmap this method
                // disposes itself.
                using var bitmap = scale < 1.0
                                       ? source.Resize(new SkiaSharp.SKImageInfo(width, height), SkiaSharp.SKFilterQuality.High)
                                       : source.Copy();

                using var image = SkiaSharp.SKImage.FromBitmap(bitmap);
                using var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 85);
                return data.ToArray();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"PoiExportService.ReadPointImage('{poi.Name}') failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads the configured warning sound as a <see cref="GpiSoundFile"/>.
        /// MP3 is used in preference to WAV when a tour guide export knows one beside it.
        /// </summary>
        public static GpiSoundFile? ReadWarningSound(string? configured, bool tourGuide)
        {
            try
            {
                var file = ChooseWarningSoundFile(configured, tourGuide, File.Exists);
                // The chosen file is checked again because ChooseWarningSoundFile returns the
                // configured path without checking that it exists.
                if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;

                var ext = Path.GetExtension(file);
                if (ext.Equals(".mp3", StringComparison.OrdinalIgnoreCase))
                    return new GpiSoundFile(File.ReadAllBytes(file), GpiSoundFormat.Mp3);
                if (ext.Equals(".wav", StringComparison.OrdinalIgnoreCase))
                    return new GpiSoundFile(File.ReadAllBytes(file), GpiSoundFormat.Wav);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"PoiExportService.ReadWarningSound failed: {ex.Message}");
            }
            // Formats other than MP3 and WAV, like any read failure, give no sound.
            return null;
        }

        /// <summary>The drop-in entry point: export the given POIs to one file per category.</summary>
        public static PoiExportResult ExportPerCategory(IReadOnlyList<POI> pois, PoiExportProcedureKind kind, PoiExportOptions options, Action<string>? progress = null)
        {
            var created = new List<string>();
            var exported = 0;

            Directory.CreateDirectory(options.ExportDirectory);

            // Points without a location are dropped before grouping, and sorting by name fixes
            // point order within each category file.
            var groups = pois.Where(p => p.HasLocation)
                             .OrderBy(p => p.Name)
                             .GroupBy(CategoryNameOf);

            foreach (var group in groups)
            {
                var categoryName = group.Key;
                // The sanitized name is used for the file, while GPI gets the raw name as its
                // category title.
                var safe = SanitizeFileName(categoryName);
                progress?.Invoke(categoryName);
                var list = group.ToList();

                string? file = null;
                switch (kind)
                {
                    case PoiExportProcedureKind.Gpx:
                        var gpx = BuildExportFileName(options.ExportDirectory, safe, options.SimpleFilenames, options.Date, ".gpx");
                        ExportGpx(list, gpx, options);
                        CopyWarningSoundNextTo(gpx, options);
                        file = gpx;
                        break;
                    case PoiExportProcedureKind.Asc:
                        var asc = BuildExportFileName(options.ExportDirectory, safe, options.SimpleFilenames, options.Date, ".asc");
                        ExportAsc(list, asc);
                        // ExportAsc can return without writing, so success is checked on disk.
                        file = File.Exists(asc) ? asc : null;
                        break;
                    case PoiExportProcedureKind.Csv:
                        // Only CSV picks a fresh "(n)" name; GPX and GPI overwrite an existing
                        // file and ASC deletes it first.
                        var csv = GetUniqueFilename(BuildExportFileName(options.ExportDirectory, safe, options.SimpleFilenames, options.Date, ".csv"));
                        ExportCsv(list, csv);
                        file = csv;
                        break;
                    case PoiExportProcedureKind.Gpi:
                        var gpi = BuildGpiFileName(options.ExportDirectory, safe, options.SimpleFilenames, options.TourGuide, options.Date);
                        file = ExportGpi(categoryName, list, gpi, options);
                        break;
                }

                if (file != null)
                {
                    created.Add(file);
                    // The count includes every located point of the group, counted only when a
                    // file came out.
                    exported += list.Count;
                }
            }

            return new PoiExportResult(created.Count, exported, created);
        }

        /// <summary>
        /// When a warning sound file is configured, a copy of the sound goes beside the GPX too,
        /// named after it.
        /// </summary>
        private static void CopyWarningSoundNextTo(string gpxFile, PoiExportOptions options)
        {
            if (string.IsNullOrEmpty(options.WarningSoundFile) || !File.Exists(options.WarningSoundFile)) return;
            try
            {
                // The sound takes the GPX's name with its own extension, so "x.gpx" gets "x.wav"
                // beside it, overwriting any earlier copy.
                var beside = Path.Combine(Path.GetDirectoryName(gpxFile)!, Path.GetFileNameWithoutExtension(gpxFile)
                                                                     + Path.GetExtension(options.WarningSoundFile));
                File.Copy(options.WarningSoundFile, beside, overwrite: true);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"PoiExportService.CopyWarningSoundNextTo failed: {ex.Message}");
            }
        }
    }
}
