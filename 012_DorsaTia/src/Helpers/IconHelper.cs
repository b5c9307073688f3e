/*
 * Loads an image file from disk into a frozen BitmapSource for use as an icon.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DorsaTia.Helpers
{
    public class IconHelper
    {
        /// <summary>
        /// Returns a BitmapSource from an iconPath.
        /// </summary>
        /// <param name="iconPath">The icon path.</param>
        /// <returns></returns>
        public static BitmapSource GetIconSource(string iconPath)
        {
            try
            {
                // A null path or a missing file yields null; any later failure ends in the
                // NotSupportedException below.
                if (iconPath == null || !File.Exists(iconPath))
                    return null;

                var uriSource = new BitmapImage();
                uriSource.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open.
                // IgnoreImageCache makes a changed file on disk be read again rather than served
                // from the cache.
                uriSource.CacheOption = BitmapCacheOption.OnLoad;
                uriSource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                uriSource.UriSource = new Uri(iconPath);
                uriSource.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                uriSource.Freeze();
                return uriSource;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("IconHelper.GetIconSource failed: {0}", ex), "Error");
            }
            throw new NotSupportedException("Icon path not supported: " + iconPath);
        }
    }
}
