/*
 * Deletes GPX files from the enabled instant-sharing folders, filtered by what the files contain.
 * The public CleanupAsync visits OneDrive, Google Drive and iCloud Drive in that order and awaits
 * the per-folder overload for each one that is enabled. That overload deletes either every .gpx
 * file or only those holding routes or tracks, depending on the item type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DorsaTia.Helpers
{
    public class InstantSharingHelper
    {
        public static async Task CleanupAsync(ItemTypeEnum itemType)
        {
            Trace.WriteLine("InstantSharingHelper.Cleanup: '" + itemType + "'", "Info");
            
            // One try covers all three folders, so an exception escaping one folder's cleanup
            // skips the folders after it and is only traced.
            try
            {
                if (Properties.Settings.Default.IsInstantSharingEnabledOneDrive)
                {
                    await CleanupAsync(itemType, Properties.Settings.Default.InstantSharingLocationOneDrive);
                }
                if (Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive)
                {
                    await CleanupAsync(itemType, Properties.Settings.Default.InstantSharingLocationGoogleDrive);
                }
                if (Properties.Settings.Default.IsInstantSharingEnabledICloudDrive)
                {
                    await CleanupAsync(itemType, Properties.Settings.Default.InstantSharingLocationICloudDrive);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"InstantSharingHelper.Cleanup failed: '{ex}'", "Error");
            }
        }

        private static async Task CleanupAsync(ItemTypeEnum itemType, string directory)
        {
            // A missing folder is traced as an error and skipped.
            if (!Directory.Exists(directory))
            {
                Trace.WriteLine("InstantSharingHelper.Cleanup failed: Directory not found: '" + directory + "'", "Error");
                return;
            }
            
            Trace.WriteLine("InstantSharingHelper.Cleanup: '" + itemType + "' '" + directory + "'", "Info");
            // Only files directly in the folder are scanned, not files in subfolders.
            foreach (var file in Directory.GetFiles(directory))
            {
                var extension = Path.GetExtension(file);
                if (string.IsNullOrEmpty(extension))
                {
                    continue;
                }
                
                // The comparison ignores case, so ".GPX" files match too.
                if (extension.ToLowerInvariant() == ".gpx")
                {
                    // All deletes every GPX file without reading it. Routes and Tracks read the
                    // file first and delete it when it holds at least one route or track, so a
                    // file with both is removed by either. Any other item type deletes nothing.
                    if (itemType == ItemTypeEnum.All)
                    {
                        try
                        {
                            File.Delete(file);    
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is traced, and the loop moves on to the next file.
                            Trace.WriteLine($"InstantSharingHelper.Cleanup failed: {ex}", "Error");
                        }
                    }
                    else if (itemType == ItemTypeEnum.Routes)
                    {
                        // Reading happens outside the per-file try. If it throws, the rest of this
                        // folder and any later folders are skipped.
                        var routes = await GpxHelper.ReadRoutesFromGpxFileAsync(file);
                        if (routes != null && routes.Any())
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine($"InstantSharingHelper.Cleanup failed: {ex}", "Error");    
                            }
                        }
                    }
                    else if (itemType == ItemTypeEnum.Tracks)
                    {
                        var tracks = await GpxHelper.ReadTracksFromGpxFileAsync(file);
                        if (tracks != null && tracks.Any())
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine($"InstantSharingHelper.Cleanup failed: {ex}", "Error");    
                            }
                        }
                    }
                }
            }
        }
    }
}
