/*
 * Resolves where cached files and attachments live: a cache folder and a POI icon folder, plus
 * fresh file paths inside the cache. Every getter that hands out a folder or a path in one creates
 * the folder first, so callers can write straight into it. Attachment questions are passed on to
 * DatabaseFileHelper.
 */
using System;
using System.IO;

namespace DorsaTia.Helpers
{
    public class CachedFileHelper
    {
        public static string GetAttachedPicturePath(string filename)
        {
            if (filename == null)
            {
                return null;
            }
            return DatabaseFileHelper.ResolvePoiFile(filename);
        }

        public static bool IsCachedFile(string filename)
        {
            // A null or empty name counts as cached.
            if (string.IsNullOrEmpty(filename))
            {
                return true;
            }
            // Database files are tested first, so one stored under the cache folder is still not
            // reported as cached.
            if (DatabaseFileHelper.IsDatabaseFile(filename))
            {
                return false;
            }
            // The prefix test ignores case, so a path that differs from the cache folder only in
            // letter case still counts.
            return filename.StartsWith(GetCachePath(), StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsDatabaseAttachment(string filename)
        {
            return DatabaseFileHelper.IsDatabaseFile(filename);
        }

        public static string GetCachePath()
        {
            var cachePath = PathHelper.GetGpxCache();
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            return cachePath;
        }

        public static string GetPOIIconPath()
        {
            var iconPath = Path.Combine(PathHelper.GetIconFolder(), "POI");
            if (!Directory.Exists(iconPath))
            {
                Directory.CreateDirectory(iconPath);
            }
            return iconPath;
        }


        public static string GetDocXPath(string filenameDOCX)
        {
            if (string.IsNullOrEmpty(filenameDOCX))
            {
                // Without a name, one is built from today's date in day-month-year form;
                // GetUniqueFilename then keeps several exports made on one day apart.
                filenameDOCX = $"Route-{DateTime.Today.ToString("dd-MM-yyyy")}.docx";
            }
            return FileHelper.GetUniqueFilename(Path.Combine(GetCachePath(), filenameDOCX));
        }

        public static string GetCachedTrackFilePath()
        {
            // A new GUID on each call gives a distinct name without checking the disk.
            return Path.Combine(GetCachePath(), $"Track-{Guid.NewGuid()}.gpx");
        }

        public static string GetCachedRouteFilePath()
        {
            return Path.Combine(GetCachePath(), $"Route-{Guid.NewGuid()}.gpx");
        }

    }
}
