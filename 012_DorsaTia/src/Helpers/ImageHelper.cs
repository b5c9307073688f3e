using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using DorsaTia.DataModel;
using DorsaTia.Managers;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Saving and converting bitmaps, and importing geotagged photos as POIs: a photo with an
    /// EXIF GPS position becomes a POI of type Photo named after the file, with the photo copied
    /// into the POI folder as its attachment.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Imports the photos one after the other (see ReadPhotoAsync).
        /// </summary>
        public static async Task ReadPhotosAsync(IEnumerable<string> filenames, GpxDataModel db)
        {
            if (filenames == null)
            {
                return;
            }

            foreach (var filename in filenames)
            {
                await ReadPhotoAsync(filename, db);
            }
        }

        /// <summary>
        /// Creates a POI from a photo with an EXIF GPS position: named after the file, of type
        /// Photo, with the EXIF summary and a copy of the photo as attachment. Files without a
        /// position (or at 0,0) and photos already imported (a POI with the same name and original
        /// path) are skipped. Errors are traced.
        /// </summary>
        public static async Task ReadPhotoAsync(string filename, GpxDataModel db)
        {
            try
            {
                if (db == null || string.IsNullOrEmpty(filename) || !File.Exists(filename))
                {
                    return;
                }

                // Read synchronously: callers wait for the import with SyncResult on the UI thread.
                var metadata = ImageMetadataReader.ReadMetadata(filename);
                var gpsDirectory = metadata.OfType<GpsDirectory>().FirstOrDefault();
                var location = gpsDirectory?.GetGeoLocation();
                if (location == null || location.IsZero)
                {
                    return;
                }

                string name = Path.GetFileName(filename);
                if (db.POIs.Any(p => p.Name == name && p.OriginalPathname == filename))
                {
                    return;
                }

                POI poi = db.POIs.Create();
                poi.GUID = Guid.NewGuid().ToString();
                poi.Name = name;
                poi.Latitude = location.Latitude;
                poi.Longitude = location.Longitude;
                if (gpsDirectory.TryGetRational(GpsDirectory.TagAltitude, out var altitude))
                {
                    // Altitude reference 1 means below sea level.
                    bool belowSeaLevel = gpsDirectory.TryGetByte(GpsDirectory.TagAltitudeRef, out var altitudeRef) && altitudeRef == 1;
                    poi.Elevation = belowSeaLevel ? -altitude.ToDouble() : altitude.ToDouble();
                }

                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(POI.TypePhoto);
                db.POIs.Add(poi);
                db.SaveChanges();

                AttachPhoto(filename, poi, db, metadata);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ImageHelper.ReadPhotoAsync failed: Filename: {filename} Error: {ex}", "Error");
            }
        }

        /// <summary>
        /// Copies the photo into the POI folder (named after the POI's GUID), stores it as the POI's
        /// attachment with the original path and the EXIF summary, and saves. Returns the POI, or
        /// null when the photo could not be attached.
        /// </summary>
        public static POI AttachPhoto(string filename, POI poi, GpxDataModel db)
        {
            try
            {
                return AttachPhoto(filename, poi, db, ImageMetadataReader.ReadMetadata(filename));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ImageHelper.AttachPhoto failed: Filename: {filename} Error: {ex}", "Error");
            }

            return null;
        }

        private static POI AttachPhoto(string filename, POI poi, GpxDataModel db, IReadOnlyList<MetadataExtractor.Directory> metadata)
        {
            if (poi == null || string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return null;
            }

            if (string.IsNullOrEmpty(poi.GUID))
            {
                poi.GUID = Guid.NewGuid().ToString();
            }

            string target = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + Path.GetExtension(filename));
            File.Copy(filename, target, true);

            poi.Attachment = DatabaseFileHelper.ToAttachmentValue(target);
            poi.OriginalPathname = filename;
            poi.ExifInfo = FormatExifInfo(metadata);
            db?.SaveChanges();
            return poi;
        }

        /// <summary>Lens model, exposure, ISO, aperture, time zone and creation time as "Key=Value" pairs.</summary>
        private static string FormatExifInfo(IReadOnlyList<MetadataExtractor.Directory> metadata)
        {
            if (metadata == null)
            {
                return null;
            }

            var subIfd = metadata.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            var ifd0 = metadata.OfType<ExifIfd0Directory>().FirstOrDefault();
            var parts = new List<string>();
            AddTag(parts, "Model", subIfd, ExifDirectoryBase.TagLensModel);
            AddTag(parts, "Exposure", subIfd, ExifDirectoryBase.TagExposureTime);
            AddTag(parts, "ISO", subIfd, ExifDirectoryBase.TagIsoEquivalent);
            AddTag(parts, "Aperture", subIfd, ExifDirectoryBase.TagAperture);
            AddTag(parts, "Timezone", subIfd, ExifDirectoryBase.TagTimeZone);
            AddTag(parts, "Created", ifd0, ExifDirectoryBase.TagDateTime);
            return string.Join(" ", parts);
        }

        private static void AddTag(List<string> parts, string key, MetadataExtractor.Directory directory, int tag)
        {
            string description = directory?.GetDescription(tag);
            if (!string.IsNullOrEmpty(description))
            {
                parts.Add(key + "=" + description);
            }
        }

        /// <summary>Opens the photo with the viewer Windows has registered for its type (the Photos app by default).</summary>
        public static void OpenPhotoInWindowsPhotosApp(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return;
                }

                Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ImageHelper.OpenPhotoInWindowsPhotosApp failed: {ex}", "Error");
            }
        }

        /// <summary>Decodes image bytes (PNG, JPEG, ...) into a frozen bitmap.</summary>
        public static BitmapImage BytesToBitmapImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();
            return image;
        }

        /// <summary>
        /// Draws the source scaled into a width x height bitmap, leaving margin pixels free on
        /// every side, and returns it as one frame for a bitmap encoder.
        /// </summary>
        public static BitmapFrame CreateResizedBitmapFrame(ImageSource source, int width, int height, int margin)
        {
            return BitmapFrame.Create(Render(source, width, height, margin, null));
        }

        /// <summary>Writes the bitmap at its own size; the format follows the extension (.jpg/.jpeg, .bmp, otherwise PNG).</summary>
        public static void SaveBitmapSourceToFile(BitmapSource source, string filename)
        {
            string extension = Path.GetExtension(filename)?.ToLowerInvariant();
            BitmapEncoder encoder = extension == ".jpg" || extension == ".jpeg" ? new JpegBitmapEncoder()
                : extension == ".bmp" ? new BmpBitmapEncoder()
                : (BitmapEncoder)new PngBitmapEncoder();
            Save(encoder, BitmapFrame.Create(source), filename);
        }

        /// <summary>Writes the bitmap scaled to width x height as JPEG.</summary>
        public static void SaveBitmapSourceToJPG(BitmapSource source, string filename, int width, int height)
        {
            Save(new JpegBitmapEncoder(), BitmapFrame.Create(Resize(source, width, height)), filename);
        }

        /// <summary>Writes the bitmap scaled to width x height as BMP (with its alpha channel).</summary>
        public static void SaveBitmapSourceToBMP(BitmapSource source, string filename, int width, int height)
        {
            Save(new BmpBitmapEncoder(), BitmapFrame.Create(Resize(source, width, height)), filename);
        }

        /// <summary>
        /// Writes the bitmap scaled to width x height onto the background colour as a 24-bit BMP
        /// without alpha channel (the form Garmin POI icons need).
        /// </summary>
        public static void SaveBitmapSourceToOpaqueBMP24(BitmapSource source, string filename, int width, int height, Color background)
        {
            var opaque = new FormatConvertedBitmap(Render(source, width, height, 0, background), PixelFormats.Bgr24, null, 0);
            Save(new BmpBitmapEncoder(), BitmapFrame.Create(opaque), filename);
        }

        private static BitmapSource Resize(BitmapSource source, int width, int height)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return source.PixelWidth == width && source.PixelHeight == height ? source : Render(source, width, height, 0, null);
        }

        private static RenderTargetBitmap Render(ImageSource source, int width, int height, int margin, Color? background)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            if (background.HasValue)
            {
                group.Children.Add(new GeometryDrawing(new SolidColorBrush(background.Value), null, new RectangleGeometry(new Rect(0, 0, width, height))));
            }

            group.Children.Add(new ImageDrawing(source, new Rect(margin, margin, Math.Max(0, width - margin * 2), Math.Max(0, height - margin * 2))));

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawDrawing(group);
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        private static void Save(BitmapEncoder encoder, BitmapFrame frame, string filename)
        {
            encoder.Frames.Add(frame);
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }
    }
}
