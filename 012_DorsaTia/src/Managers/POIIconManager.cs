/*
 * Maintains a list of named, frozen bitmap images for point-of-interest types and categories, read
 * from the POI icon folder on disk. Open stores the database context and calls Refresh. Refresh
 * first rebuilds Icons from every png and bmp file, then adds entries named after each type's and
 * category's ThumbnailName. AddIcon copies a chosen file into the icon folder, stores its file
 * name on the database row and reloads the icons. Lookups match on the lowercased ThumbnailName,
 * and ExportAll and ImportAll copy icon files between the local folders and a synchronization
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class POIIconManager
    {
        private static POIIconManager current;

        public string IconPath { get; private set; }

        public bool IsOpen { get; private set; }

        private GpxDataModel DB { get; set; }

        /// <summary>
        /// Single shared instance, created on first access; the private constructor prevents any
        /// other instance.
        /// </summary>
        public static POIIconManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new POIIconManager();
                }

                return current;
            }
        }

        /// <summary>
        /// Always the same list instance: refreshes clear and refill it, and RefreshAllIcons
        /// returns it.
        /// </summary>
        public List<NamedBitmapImageViewModel> Icons { get; } = new List<NamedBitmapImageViewModel>();

        private POIIconManager()
        {
        }

        public void Open(GpxDataModel db)
        {
            // Refresh rethrows, and its exception is traced here, so Open itself does not throw
            // even though IsOpen is already true by then.
            try
            {
                this.DB = db;

                IsOpen = true;
                Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIIconManager.Open failed: {ex}", "Error");
            }
        }

        public void Close()
        {
            // DB is kept after closing; only IsOpen stops Refresh from doing any work.
            IsOpen = false;

            if (Icons != null)
            {
                Icons.Clear();
            }
        }

        public void Refresh()
        {
            if (IsOpen)
            {
                try
                {
                    // Order matters: RefreshAllIcons clears Icons, and RefreshCategorizedIcons
                    // then adds only names that are not already present.
                    RefreshAllIcons();
                    RefreshCategorizedIcons();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"POIIconManager.Refresh failed: {ex}", "Error");
                    throw;
                }
            }
        }

        /// <summary>
        /// The row is reloaded by Id so the change is saved through this manager's context. An
        /// existing destination file with the same name is kept, so a different image with a reused
        /// file name does not replace it. Only RefreshAllIcons runs afterwards, not the categorized
        /// pass.
        /// </summary>
        public void AddIcon(POIType poiType, string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            var dbPoiType = DB.POITypes.FirstOrDefault(t => t.Id == poiType.Id);
            if (dbPoiType != null && File.Exists(filename))
            {
                var destinationFilename = Path.Combine(CachedFileHelper.GetPOIIconPath(), Path.GetFileName(filename));
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(filename, destinationFilename);
                }

                dbPoiType.ThumbnailName = Path.GetFileName(destinationFilename);
                DB.SaveChanges();

                RefreshAllIcons();
            }
        }

        public void AddIcon(POICategory poiCategory, string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            var dbPoiCategory = DB.POICategories.FirstOrDefault(t => t.Id == poiCategory.Id);
            if (dbPoiCategory != null && File.Exists(filename))
            {
                var destinationFilename = Path.Combine(CachedFileHelper.GetPOIIconPath(), Path.GetFileName(filename));
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(filename, destinationFilename);
                }

                dbPoiCategory.ThumbnailName = Path.GetFileName(destinationFilename);
                DB.SaveChanges();

                RefreshAllIcons();
                // POICategoryManager reloads its categories so their thumbnails reflect the new
                // ThumbnailName.
                POICategoryManager.Current.Refresh();
            }
        }

        public List<NamedBitmapImageViewModel> RefreshAllIcons()
        {
            try
            {
                // Icons is emptied first; if the folder cannot be read, the error is traced and
                // Icons stays empty.
                Icons.Clear();

                IconPath = CachedFileHelper.GetPOIIconPath();

                var files = new List<string>();
                // Full paths are lowercased, so entries are named by lowercase file name; for
                // example, a file Tree.PNG is listed as tree.png.
                files.AddRange(Directory.EnumerateFiles(IconPath, "*.png")?.Select(f => f.ToLower()).ToList());
                files.AddRange(Directory.EnumerateFiles(IconPath, "*.bmp")?.Select(f => f.ToLower()).ToList());

                if (files != null && files.Any())
                {
                    foreach (var file in files)
                    {
                        Icons.Add(new NamedBitmapImageViewModel(Path.GetFileName(file), CreateBitmapImage(file)));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIIconManager.GetAllIcons failed: {ex}", "Error");
            }

            return Icons;
        }

        /// <summary>
        /// Adds entries named with ThumbnailName exactly as stored. For ThumbnailName Tree.png and
        /// file tree.png, Icons already holds tree.png, so a second entry named Tree.png is added
        /// for the same file. With a lowercase ThumbnailName nothing is added. Exceptions are not
        /// caught here but in Refresh.
        /// </summary>
        private void RefreshCategorizedIcons()
        {
            var poiTypes = DB.POITypes.ToList();
            var poiCategories = DB.POICategories.ToList();

            IconPath = CachedFileHelper.GetPOIIconPath();

            var files = Directory.EnumerateFiles(IconPath, "*.png")?.Select(f => f.ToLower()).ToList();
            files.AddRange(Directory.EnumerateFiles(IconPath, "*.bmp")?.Select(f => f.ToLower()).ToList());

            if (files != null && files.Count > 0)
            {
                foreach (var poiType in poiTypes.Where(t => !string.IsNullOrEmpty(t.ThumbnailName)))
                {
                    if (files.Any(f => f.Contains(poiType.ThumbnailName.ToLower())))
                    {
                        var file = files.First(f => f.EndsWith(poiType.ThumbnailName.ToLower()));

                        if (!Icons.Any(i => i.Name == poiType.ThumbnailName))
                        {
                            Icons.Add(new NamedBitmapImageViewModel(poiType.ThumbnailName, CreateBitmapImage(file)));
                        }
                    }
                }

                foreach (var poiCategory in poiCategories.Where(t => !string.IsNullOrEmpty(t.ThumbnailName)))
                {
                    if (files.Any(f => f.Contains(poiCategory.ThumbnailName.ToLower())))
                    {
                        var file = files.First(f => f.EndsWith(poiCategory.ThumbnailName.ToLower()));

                        if (!Icons.Any(i => i.Name == poiCategory.ThumbnailName))
                        {
                            Icons.Add(new NamedBitmapImageViewModel(poiCategory.ThumbnailName, CreateBitmapImage(file)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stored name is lowercased before matching, so it finds the entries RefreshAllIcons
        /// created from file names. It returns null for a null category, an empty name or no match.
        /// </summary>
        public BitmapImage TryGetCategoryIcon(POICategory poiCategory)
        {
            if (poiCategory == null || string.IsNullOrEmpty(poiCategory.ThumbnailName))
            {
                return null;
            }

            if (Icons.Any(i => i.Name == poiCategory.ThumbnailName.ToLower()))
            {
                return Icons.First(i => i.Name == poiCategory.ThumbnailName.ToLower()).Image;
            }

            return null;
        }

        /// <summary>
        /// Same lowercased name match as TryGetCategoryIcon, applied to a type's ThumbnailName.
        /// </summary>
        public BitmapImage TryGetTypeIcon(POIType poiType)
        {
            if (poiType == null || string.IsNullOrEmpty(poiType.ThumbnailName))
            {
                return null;
            }

            if (Icons.Any(i => i.Name == poiType.ThumbnailName.ToLower()))
            {
                return Icons.First(i => i.Name == poiType.ThumbnailName.ToLower()).Image;
            }

            return null;
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit so the file is not left open.
        /// IgnoreImageCache makes a changed file on disk load again instead of a cached image.
        /// Freeze makes the image read-only and usable from other threads. On failure null is
        /// returned, so an entry in Icons can hold a null Image.
        /// </summary>
        private BitmapImage CreateBitmapImage(string filename)
        {
            try
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(filename);
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIIconManager.CreateBitmapSource failed: {ex}", "Error");
            }

            return null;
        }

        public void DebugPersistIcons()
        {
        }

        /// <summary>
        /// Top-level files in the Icons export folder are deleted before copying, and files copied
        /// from the icon folder overwrite same-named ones.
        /// </summary>
        internal void ExportAll()
        {
            try
            {
                var exportDirectory = Path.Combine(Settings.Default.SynchronizeAllDirectory, "Icons");
                if (!Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }
                else
                {
                    foreach (var file in Directory.GetFiles(exportDirectory).ToList())
                    {
                        File.Delete(file);
                    }
                }

                foreach (var file in Directory.GetFiles(PathHelper.GetIconFolder()).ToList())
                {
                    var destinationFilename = Path.Combine(exportDirectory, Path.GetFileName(file));
                    File.Copy(file, destinationFilename, true);
                }

                // The POI subfolder receives the POI icons. Files already in it are not removed.
                exportDirectory = Path.Combine(exportDirectory, "POI");
                if (!Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }

                foreach (var file in Directory.GetFiles(PathHelper.GetPoiIconsFolder()).ToList())
                {
                    var destinationFilename = Path.Combine(exportDirectory, Path.GetFileName(file));
                    File.Copy(file, destinationFilename, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIconManager.ExportAll failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// A missing directory ends the import early, but the finally block still runs
        /// RefreshAllIcons on every path out of the try.
        /// </summary>
        internal void ImportAll(string importAllDirectory)
        {
            try
            {
                if (!Directory.Exists(importAllDirectory))
                {
                    return;
                }

                foreach (var file in Directory.GetFiles(importAllDirectory).ToList())
                {
                    var destinationFilename = Path.Combine(PathHelper.GetIconFolder(), Path.GetFileName(file));
                    try
                    {
                        // A file that fails to copy is skipped, so the remaining files are still
                        // imported.
                        File.Copy(file, destinationFilename, true);
                    }
                    catch
                    {
                    }
                }

                importAllDirectory = Path.Combine(importAllDirectory, "POI");
                if (!Directory.Exists(importAllDirectory))
                {
                    return;
                }

                foreach (var file in Directory.GetFiles(importAllDirectory).ToList())
                {
                    // The POI subfolder is imported into the POI icons folder, the same folder
                    // used as the source by export.
                    var destinationFilename = Path.Combine(PathHelper.GetPoiIconsFolder(), Path.GetFileName(file));
                    try
                    {
                        // Existing POI icons with the same name are overwritten, and a failed copy
                        // is skipped like above.
                        File.Copy(file, destinationFilename, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIIconManager.ImportAll failed: {ex}", "Error");
            }
            finally
            {
                RefreshAllIcons();
            }
        }
    }
}
