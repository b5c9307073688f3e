/*
 * Moves POI data between the database and files in a chosen folder. The POI exports group POIs by
 * category id and write one GPX file per group through GpxHelper. A ProgressInfoManager display
 * runs during these exports and can be cancelled between groups, and each existing attachment is
 * copied beside the GPX files. POI types and categories are written as one JSON file each,
 * together with their thumbnail icon. The static import methods read such files back, match on
 * Name to add new rows or update an icon, and copy icons into the POI icon folder. The commands
 * are created lazily and enable themselves from the current POI selection, and IsInsideFolder
 * guards every icon copy so a thumbnail name can only resolve to a file within its expected
 * folder.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Exports all POIs of the database, one GPX file per category.
        /// </summary>
        /// <param name="targetDirectory">The target directory.</param>
        /// <param name="showMessage">Whether to show a summary message.</param>
        /// <returns></returns>
        private async Task<int> ExportAllPOIsCore(string targetDirectory, bool showMessage = false)
        {
            // Any exception in the grouping, the GPX export or the dialogs lands in the catch
            // below, which shows the message and makes the method return 0 rather than a partial
            // count.
            try
            {
                int categoryCount = 0;
                int exportedPOICount = 0;
                // Grouping happens after ordering by Name, so POIs keep name order within each
                // group, and POIs with a null POICategoryId form one group with a null key. The
                // group count sizes the progress range, one step per group.
                List<IGrouping<int?, POI>> categoryRow = DB.POIs.OrderBy(p => p.Name).GroupBy(c => c.POICategoryId).ToList();

                ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, categoryRow.Count(), 0, Resources.Progress_ExportingAllPOIs);
                // The loop runs over a fresh evaluation of the same ordered grouping, so each
                // iteration handles one category group.
                foreach (var grp in DB.POIs.OrderBy(p => p.Name).GroupBy(c => c.POICategoryId).ToList())
                {
                    // Progress advances before the cancellation check, so a cancelled group still
                    // moves the bar one step. Breaking leaves exportedPOICount at the POIs of the
                    // groups already handled, and that count is still returned.
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportAllPOIsCore));
                    if (ProgressInfoManager.Current.IsCancellationRequested == true)
                        break;

                    categoryCount++;
                    // A null key takes the localized no-category text; otherwise the name comes
                    // from POICategoryManager by id.
                    var categoryName = grp.Key == null ? Resources.Text_NoCategory : POICategoryManager.Current.GetNameById(grp.Key.Value);
                    // The file name is the current date plus the cleaned category name, e.g.
                    // category 'Huts' gives 'yyyy.MM.dd-POI-Export-[Huts].gpx', so a second run on
                    // the same day targets the same file.
                    var filename = Path.Combine(targetDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-POI-Export-[" + FilenameHelper.RemoveInvalidCharactersFromFilename(categoryName) + "].gpx");

                    var poiList = grp.ToList();
                    // The count is added before the GPX write; if that write throws, the outer
                    // catch returns 0 anyway.
                    exportedPOICount += poiList.Count();

                    List<PoiViewModel> exportList = new List<PoiViewModel>();
                    foreach (var item in poiList)
                    {
                        // Each POI is wrapped in a PoiViewModel, which exposes the
                        // AttachmentFullPathname read below.
                        exportList.Add(new PoiViewModel(item));
                    }

                    if (exportList.Any() == true)
                    {
                        // Written with POITargetDeviceType.Undefined; the GPX write is awaited
                        // before any attachment of the group is copied.
                        await GpxHelper.ExportPOIsToGPXFileAsync(MainViewModel.Parent, exportList, filename, POITargetDeviceType.Undefined, false);

                        // Only POIs with an Attachment are considered, and an attachment file
                        // missing on disk is skipped without a trace entry.
                        foreach (var export in exportList.Where(p => p.Attachment != null))
                        {
                            if (File.Exists(export.AttachmentFullPathname))
                            {
                                var afilename = Path.GetFileName(export.AttachmentFullPathname);
                                // Attachments land flat in the target directory under their own
                                // file name, so two attachments with the same name from different
                                // folders end up as one file, the later one kept.
                                var afile = Path.Combine(targetDirectory, afilename);

                                // A failed copy is only traced, so one unreadable attachment does
                                // not stop the remaining POIs or groups.
                                try
                                {
                                    // The existing file is deleted first because File.Copy without
                                    // the overwrite flag throws when the target exists.
                                    if (File.Exists(afile))
                                        File.Delete(afile);
                                    File.Copy(export.AttachmentFullPathname, afile);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine($"DatabaseViewModel.ExportPOIsCore failed: {ex}", "Error");
                                }
                            }
                        }
                    }
                }

                // The progress display is closed before the summary dialog opens; the finally
                // block calls Close again on every exit path.
                if (showMessage == true)
                {
                    ProgressInfoManager.Current.Close(false, nameof(ExportAllPOIsCore));

                    // e.g. 12 POIs across three groups yield the finished text, then 12, then the
                    // exported text.
                    string message = $"{Resources.Text_ExportFinished}: {exportedPOICount} {Resources.Text_POIsExported}";
                    MessageDialog.Show(this.MainViewModel.Parent, message);
                    Trace.WriteLine(message, "Info");
                }

                return exportedPOICount;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DatabaseViewModel.ExportAllPOIsCore failed: {ex}", "Error");
                // Errors are shown to the user as well as traced.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportAllPOIsCore));
            }
            return 0;
        }

        public ICommand ExportPOIsCommand
        {
            get
            {
                // The command is created once, on first access. Its can-execute check runs again
                // on each query; only selected POIs are exported, so it needs a selection.
                if (this.exportPOIsCommand == null)
                    this.exportPOIsCommand = new CommandHandler(async () => await ExecuteExportPOIsCommand(), () => this.SelectedPOIs.OfType<POI>().Any());

                return this.exportPOIsCommand;
            }
        }

        /// <summary>
        /// Asks for a target folder and exports the current selection into it with a summary
        /// message. With IsFolderPicker set, dlg.FileName holds the chosen folder path, not a file.
        /// </summary>
        private async Task ExecuteExportPOIsCommand()
        {
            CommonOpenFileDialog dlg = new CommonOpenFileDialog()
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder),
            };

            // Only the selection is exported.
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // The selection is checked again after the dialog closes; with no POI selected
                // nothing is exported.
                if (this.SelectedPOIs.OfType<POI>().Any())
                {
                    // ToList hands the export a list of its own, separate from the SelectedPOIs
                    // collection.
                    await this.ExportPOIsCore(this.SelectedPOIs.OfType<POI>().ToList(), dlg.FileName, true);
                }
            }
        }

        /// <summary>
        /// Runs the same per-category GPX export and attachment copy as ExportAllPOIsCore, but over
        /// the given list instead of the whole database. Returns the number of POIs in the groups
        /// handled, or 0 for an empty list or on any exception.
        /// </summary>
        private async Task<int> ExportPOIsCore(List<POI> selectedPOIs, string targetDirectory, bool showMessage = false)
        {
            try
            {
                // An empty list skips the export and falls through to return 0; no progress
                // display is opened, though the finally block still calls Close.
                if (selectedPOIs.Any() == true)
                {
                    int categoryCount = 0;
                    int exportedPOICount = 0;
                    // This grouping is both the progress range and the loop source. For example,
                    // five POIs in categories 1, 1, 2, null, 2 give three groups and three
                    // progress steps.
                    List<IGrouping<int?, POI>> categoryRow = selectedPOIs.OrderBy(p => p.Name).GroupBy(c => c.POICategoryId).ToList();

                    ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, categoryRow.Count(), 0, Resources.Progress_ExportingPOIs);
                    foreach (var grp in categoryRow)
                    {
                        // Advances once per group before the cancel check; a cancel keeps the
                        // count of the groups already done.
                        ProgressInfoManager.Current.IncrementProgress(nameof(ExportPOIsCore));
                        if (ProgressInfoManager.Current.IsCancellationRequested == true)
                            break;

                        categoryCount++;
                        var categoryName = grp.Key == null ? Resources.Text_NoCategory : POICategoryManager.Current.GetNameById(grp.Key.Value);
                        // The file name holds only the date and the category name, so exports of
                        // the same category on the same day replace each other. Like the type
                        // export, the category name is cleaned of invalid characters.
                        var filename = Path.Combine(targetDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-POI-Export-[" + FilenameHelper.RemoveInvalidCharactersFromFilename(categoryName) + "].gpx");

                        var poiList = grp.ToList();
                        exportedPOICount += poiList.Count();

                        List<PoiViewModel> exportList = new List<PoiViewModel>();
                        foreach (var item in poiList)
                        {
                            exportList.Add(new PoiViewModel(item));
                        }

                        if (exportList.Any() == true)
                        {
                            // Each group's GPX file is complete before its attachments are copied
                            // next to it.
                            await GpxHelper.ExportPOIsToGPXFileAsync(this.MainViewModel.Parent, exportList, filename, POITargetDeviceType.Undefined, false);

                            foreach (var export in exportList.Where(p => p.Attachment != null))
                            {
                                if (File.Exists(export.AttachmentFullPathname))
                                {
                                    var afilename = Path.GetFileName(export.AttachmentFullPathname);
                                    var afile = Path.Combine(targetDirectory, afilename);

                                    try
                                    {
                                        // Deleting first lets File.Copy, called without overwrite,
                                        // replace an older copy of the same attachment.
                                        if (File.Exists(afile))
                                            File.Delete(afile);
                                        File.Copy(export.AttachmentFullPathname, afile);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Copy errors are traced and the loop goes on with the
                                        // next attachment.
                                        Trace.WriteLine($"DatabaseViewModel.ExportPOIsCore failed: {ex}", "Error");
                                    }
                                }
                            }
                        }
                    }

                    if (showMessage == true)
                    {
                        // Closed before the modal summary; the finally block closes it again
                        // regardless.
                        ProgressInfoManager.Current.Close(false, nameof(ExportPOIsCore));

                        string message = $"{Resources.Text_ExportFinished}: {exportedPOICount} {Resources.Text_POIsExported}";
                        MessageDialog.Show(this.MainViewModel.Parent, message);
                        Trace.WriteLine(message, "Info");
                    }

                    return exportedPOICount;
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and shown, and the method then returns 0.
                Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIsCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportPOIsCore));
            }
            return 0;
        }

        /// <summary>
        /// Writes each POIType in the database as a JSON file with a .POIType extension, plus its
        /// thumbnail icon when one exists. Returns how many types were written before the end of
        /// the loop or the first exception.
        /// </summary>
        private int ExportPOITypes(List<POIType> poiTypes, string targetDirectory)
        {
            int num = 0;
            try
            {
                if (DB.POITypes.Any<POIType>())
                {
                    foreach (POIType item in DB.POITypes.ToList<POIType>())
                    {
                        string acceptableFilename = FilenameHelper.RemoveInvalidCharactersFromFilename(item.Name);
                        // The type name is passed through
                        // FilenameHelper.RemoveInvalidCharactersFromFilename and placed between
                        // the date and the extension, e.g. 'yyyy.MM.dd-Export-[Hut].POIType'.
                        string path = Path.Combine(targetDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-Export-[" + acceptableFilename + "].POIType");
                        // A file from an earlier export of the same type on the same day is
                        // replaced.
                        if (System.IO.File.Exists(path))
                            System.IO.File.Delete(path);
                        // The whole entity is serialized with Json.NET default settings; the
                        // import methods read Name and ThumbnailName back from such files.
                        System.IO.File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(item));
                        if (!string.IsNullOrEmpty(item.ThumbnailName))
                        {
                            var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), item.ThumbnailName);
                            var newImage = Path.Combine(targetDirectory, item.ThumbnailName);
                            // ThumbnailName is joined onto both folders, so a name holding '..' or
                            // a rooted path could point elsewhere. IsInsideFolder requires both
                            // resolved paths to stay within their folder and the icon must exist,
                            // otherwise no copy is made and the type still counts.
                            if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && IsInsideFolder(targetDirectory, newImage) && System.IO.File.Exists(oldImage))
                            {
                                if (System.IO.File.Exists(newImage))
                                    System.IO.File.Delete(newImage);
                                System.IO.File.Copy(oldImage, newImage);
                            }
                        }
                        // Counted per JSON file written, whether or not an icon was copied.
                        ++num;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; types already written stay on disk and are counted
                // in the result.
                Trace.WriteLine(string.Format("DatabaseViewModel.ExportPOITypes failed: {0}", ex), "Error");
            }
            return num;
        }

        /// <summary>
        /// Uses the same scheme as ExportPOITypes for each POICategory in the database, with the
        /// .POICategory extension and the same icon folder and path guards.
        /// </summary>
        private int ExportPOICategories(List<POICategory> poiTypes, string targetDirectory)
        {
            int num = 0;
            try
            {
                if (DB.POICategories.Any<POICategory>())
                {
                    foreach (POICategory item in DB.POICategories.ToList<POICategory>())
                    {
                        string acceptableFilename = FilenameHelper.RemoveInvalidCharactersFromFilename(item.Name);
                        // Type and category exports differ only in extension, so a type and a
                        // category of the same name produce two distinct files.
                        string path = Path.Combine(targetDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-Export-[" + acceptableFilename + "].POICategory");
                        if (System.IO.File.Exists(path))
                            System.IO.File.Delete(path);
                        System.IO.File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(item));
                        if (!string.IsNullOrEmpty(item.ThumbnailName))
                        {
                            var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), item.ThumbnailName);
                            var newImage = Path.Combine(targetDirectory, item.ThumbnailName);
                            if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && IsInsideFolder(targetDirectory, newImage) && System.IO.File.Exists(oldImage))
                            {
                                if (System.IO.File.Exists(newImage))
                                    System.IO.File.Delete(newImage);
                                System.IO.File.Copy(oldImage, newImage);
                            }
                        }
                        // One count per category file written.
                        ++num;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.ExportPOICategories failed: {0}", ex), "Error");
            }
            return num;
        }

        /// <summary>
        /// Reads .poitype JSON files and merges them into db by Name: an unknown name adds a row,
        /// while a known name only has its ThumbnailName updated. Icons are copied from the file's
        /// folder into the POI icon folder when not already there. Returns the number of matching
        /// files processed up to the first exception, including files that changed nothing.
        /// </summary>
        public static int ImportPOITypes(string[] filenames, GpxDataModel db)
        {
            int num = 0;
            try
            {
                // A null array returns 0.
                if (filenames != null)
                {
                    // The extension test is case-insensitive through ToLowerInvariant, so the
                    // '.POIType' files written by ExportPOITypes match; other entries in the array
                    // are ignored.
                    foreach (var filename in filenames.Where(f => !string.IsNullOrEmpty(f) && f.ToLowerInvariant().EndsWith(".poitype")))
                    {
                        var json = System.IO.File.ReadAllText(filename);
                        POIType poiType = Newtonsoft.Json.JsonConvert.DeserializeObject<POIType>(json);
                        // Name alone decides whether a row is new; no other field of the file is
                        // compared.
                        if (db.POITypes.Any(t => t.Name == poiType.Name) == false)
                        {
                            // The row is added before its fields are set; Entity Framework picks
                            // up the assigned values when SaveChanges detects changes.
                            POIType newPOIType = db.POITypes.Create();
                            db.POITypes.Add(newPOIType);
                            newPOIType.Name = poiType.Name;
                            newPOIType.ThumbnailName = poiType.ThumbnailName;

                            if (!string.IsNullOrEmpty(newPOIType.ThumbnailName))
                            {
                                var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), newPOIType.ThumbnailName);
                                // The icon is copied only if the icon folder holds no file of that
                                // name yet, so an existing icon is never replaced by an imported
                                // one.
                                if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && System.IO.File.Exists(oldImage) == false)
                                {
                                    // The source icon is looked up next to the imported JSON file,
                                    // where ExportPOITypes places it, and must also resolve inside
                                    // that folder.
                                    var image = Path.Combine(Path.GetDirectoryName(filename), newPOIType.ThumbnailName);
                                    if (IsInsideFolder(Path.GetDirectoryName(filename), image) && System.IO.File.Exists(image) == true)
                                    {
                                        System.IO.File.Copy(image, oldImage, true);
                                    }
                                }
                            }

                            // Saved per file, so rows imported before a later failure are kept.
                            db.SaveChanges();
                        }
                        else 
                        {
                            // For an existing name, a file without a thumbnail leaves the row
                            // untouched.
                            if (!string.IsNullOrEmpty(poiType.ThumbnailName))
                            {
                                var dbType = db.POITypes.First(t => t.Name == poiType.Name);
                                // Only a differing thumbnail name triggers the update, the icon
                                // copy and the save.
                                if (dbType.ThumbnailName != poiType.ThumbnailName)
                                {
                                    dbType.ThumbnailName = poiType.ThumbnailName;

                                    var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), poiType.ThumbnailName);
                                    if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && System.IO.File.Exists(oldImage) == false)
                                    {
                                        var image = Path.Combine(Path.GetDirectoryName(filename), poiType.ThumbnailName);
                                        if (IsInsideFolder(Path.GetDirectoryName(filename), image) && System.IO.File.Exists(image) == true)
                                        {
                                            System.IO.File.Copy(image, oldImage, true);
                                        }
                                    }

                                    db.SaveChanges();
                                }
                            }
                        }
                        // Counted for every matching file read, even when the row already matched
                        // and nothing changed.
                        ++num;
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable file or a failed save stops the loop, and files after it are not
                // imported.
                Trace.WriteLine(string.Format("DatabaseViewModel.ImportPOITypes failed: {0}", ex), "Error");
            }
            return num;
        }

        /// <summary>
        /// Performs the same merge by Name as ImportPOITypes, for .poicategory files into
        /// POICategories, with the same icon rules and counting.
        /// </summary>
        public static int ImportPOICategories(string[] filenames, GpxDataModel db)
        {
            int num = 0;
            try
            {
                if (filenames != null)
                {
                    foreach (var filename in filenames.Where(f => !string.IsNullOrEmpty(f) && f.ToLowerInvariant().EndsWith(".poicategory")))
                    {
                        var json = System.IO.File.ReadAllText(filename);
                        POICategory poiCategory = Newtonsoft.Json.JsonConvert.DeserializeObject<POICategory>(json);
                        if (db.POICategories.Any(t => t.Name == poiCategory.Name) == false)
                        {
                            POICategory newPOICategory = db.POICategories.Create();
                            db.POICategories.Add(newPOICategory);
                            newPOICategory.Name = poiCategory.Name;
                            newPOICategory.ThumbnailName = poiCategory.ThumbnailName;

                            if (!string.IsNullOrEmpty(newPOICategory.ThumbnailName))
                            {
                                var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), newPOICategory.ThumbnailName);
                                if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && System.IO.File.Exists(oldImage) == false)
                                {
                                    var image = Path.Combine(Path.GetDirectoryName(filename), newPOICategory.ThumbnailName);
                                    if (IsInsideFolder(Path.GetDirectoryName(filename), image) && System.IO.File.Exists(image) == true)
                                    {
                                        System.IO.File.Copy(image, oldImage, true);
                                    }
                                }
                            }

                            db.SaveChanges();
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(poiCategory.ThumbnailName))
                            {
                                // Any above already found this name, so First returns a row here.
                                var dbType = db.POICategories.First(t => t.Name == poiCategory.Name);
                                if (dbType.ThumbnailName != poiCategory.ThumbnailName)
                                {
                                    dbType.ThumbnailName = poiCategory.ThumbnailName;

                                    var oldImage = Path.Combine(CachedFileHelper.GetPOIIconPath(), poiCategory.ThumbnailName);
                                    if (IsInsideFolder(CachedFileHelper.GetPOIIconPath(), oldImage) && System.IO.File.Exists(oldImage) == false)
                                    {
                                        var image = Path.Combine(Path.GetDirectoryName(filename), poiCategory.ThumbnailName);
                                        if (IsInsideFolder(Path.GetDirectoryName(filename), image) && System.IO.File.Exists(image) == true)
                                        {
                                            System.IO.File.Copy(image, oldImage, true);
                                        }
                                    }

                                    db.SaveChanges();
                                }
                            }
                        }
                        // Counts each matching file read, changed or not.
                        ++num;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.ImportPOICategories failed: {0}", ex), "Error");
            }
            return num;
        }

        /// <summary>
        /// Enabled when exactly one selected POI has an Attachment; further selected POIs without
        /// one do not disable it.
        /// </summary>
        public ICommand ExportPOIPictureCommand
        {
            get
            {
                if (this.exportPOIPictureCommand == null)
                    this.exportPOIPictureCommand = new CommandHandler(() => this.ExecuteExportPOIPictureCommand(), () => this.SelectedPOIs.OfType<POI>().Where<POI>(p => p.Attachment != null).Count() == 1);

                return this.exportPOIPictureCommand;
            }
        }

        /// <summary>
        /// Saves the attachment of the single selected POI to a file the user picks, acting only
        /// when the selection holds exactly one POI.
        /// </summary>
        private void ExecuteExportPOIPictureCommand()
        {
            try
            {
                List<POI> list = this.SelectedPOIs.OfType<POI>().ToList<POI>();
                if (list.Count<POI>() == 1)
                {
                    POI poi = list.First<POI>();
                    // The selection is cleared and the map message sent before the file is
                    // resolved, so the selection is gone even when the method returns early below.
                    UnSelectPOIs();
                    // attachment is the name suggested in the save dialog; ResolvePoiFile gives
                    // the full path on disk to copy from.
                    var attachment = DatabaseFileHelper.ToAttachmentValue(poi.Attachment);
                    var fullPhotoPath = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);
                    // A missing or unresolved file is only traced; the user gets no message.
                    if (string.IsNullOrEmpty(fullPhotoPath) || !System.IO.File.Exists(fullPhotoPath))
                    {
                        Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIPictureCommand failed: File not found: '{fullPhotoPath}'");
                        return;
                    }

                    Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog()
                    {
                        Title = Resources.Title_SavePicture,
                        Filter = Resources.Text_Filter_Pictures,
                        DefaultExt = "jpg",
                        FileName = attachment,
                        CheckPathExists = true,
                        InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastJpgFolder)
                    };
                    // GetValueOrDefault treats a null dialog result like cancel.
                    if (CommonDialogHelper.ShowDialog(saveFileDlg).GetValueOrDefault())
                    {
                        try
                        {
                            // With overwrite set, an existing target file chosen in the dialog is
                            // replaced.
                            System.IO.File.Copy(fullPhotoPath, saveFileDlg.FileName, true);
                        }
                        catch (Exception ex)
                        {
                            // Copy errors are only traced here; the outer catch, which also shows
                            // a message box, covers failures before the dialog.
                            Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIPictureCommand failed: {ex}", "Error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIPictureCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the POI selection and sends InitializeMapMessage(false) through the MVVM Light
        /// default messenger to any registered receiver.
        /// </summary>
        private void UnSelectPOIs()
        {
            this.SelectedPOIs.Clear();
            Messenger.Default.Send<InitializeMapMessage>(new InitializeMapMessage(false));
        }

        /// <summary>
        /// Tells whether path resolves to a location below folder. For example, with folder
        /// 'C:\Icons', 'C:\Icons\a.png' is inside, 'C:\Icons\..\x.png' resolves to 'C:\x.png' and
        /// is not, and 'C:\IconsOld\a.png' is not.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // A null or empty folder stands for the current directory. Trimming separators and
            // then appending exactly one makes 'C:\Icons' and 'C:\Icons\' yield the same base
            // 'C:\Icons\'.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves '..' segments before the prefix test, and the trailing
            // separator on the base keeps sibling folders with a longer name out. The comparison
            // ignores case, and the folder itself, with nothing after it, does not count as
            // inside.
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Enabled when more than one selected POI has an Attachment, the counterpart of the
        /// single-picture command above.
        /// </summary>
        public ICommand ExportPOIPicturesCommand
        {
            get
            {
                if (this.exportPOIPicturesCommand == null)
                    this.exportPOIPicturesCommand = new CommandHandler(() => this.ExecuteExportPOIPicturesCommand(), () => this.SelectedPOIs.OfType<POI>().Where<POI>(p => p.Attachment != null).Count() > 1);

                return this.exportPOIPicturesCommand;
            }
        }
    }
}
