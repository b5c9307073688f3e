/*
 * Describes a file chosen for import by splitting its path into name, extension and directory. It
 * also looks in the same folder for an image with the same base name to use as a thumbnail. That
 * lookup runs once, in the constructor. HasThumbnail checks the disk again on each read, so it
 * turns false if the image is later removed.
 */
using DorsaTia.Core.Gpx;
using System.IO;

namespace DorsaTia.Models
{
    public class ImportFile
    {
        public string Pathname { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public string DirectoryName { get; set; }
        public string Thumbnail { get; set; }
        public bool HasThumbnail
        {
            get
            {
                return !string.IsNullOrEmpty(Thumbnail)
                    && File.Exists(Thumbnail);
            }
        }

        public string FilenameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(Pathname);
            }
        }

        public ImportFile(string pathname)
        {
            this.Pathname = pathname;
            Filename = Path.GetFileName(pathname);
            DirectoryName = Path.GetDirectoryName(pathname);
            Extension = Path.GetExtension(pathname);

            // Each candidate shares the file's folder and base name, e.g. C:\Tracks\trip.gpx
            // yields C:\Tracks\trip.bmp, trip.png, trip.jpg and trip.jpeg.
            var thumbnailBitmap =
                Path.Combine(DirectoryName, System.IO.Path.GetFileNameWithoutExtension(pathname) + ".bmp");
            var thumbnailPng = Path.Combine(DirectoryName, System.IO.Path.GetFileNameWithoutExtension(pathname) + ".png");
            var thumbnailJpg = Path.Combine(DirectoryName, System.IO.Path.GetFileNameWithoutExtension(pathname) + ".jpg");
            var thumbnailJpeg = Path.Combine(DirectoryName, System.IO.Path.GetFileNameWithoutExtension(pathname) + ".jpeg");

            // Automatically find a thumbnail
            if (File.Exists(thumbnailBitmap))
            {
                // The checks run in the order bmp, png, jpg, jpeg, and the first file found wins;
                // if none exists, Thumbnail stays null.
                Thumbnail = thumbnailBitmap;
            }
            else if (File.Exists(thumbnailPng))
            {
                Thumbnail = thumbnailPng;
            }
            else if (File.Exists(thumbnailJpg))
            {
                Thumbnail = thumbnailJpg;
            }
            else if (File.Exists(thumbnailJpeg))
            {
                Thumbnail = thumbnailJpeg;
            }
        }
    }
}
