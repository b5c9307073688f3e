/*
 * Wraps calls to the MediaDevices library for portable devices. Each method catches every
 * exception, writes it to Trace under the "Error" category and returns null, so callers must
 * handle a null result. The property getters return trimmed strings. GetUniqueFilename picks a
 * free name on the device. TryFindDirectory searches a limited number of levels below the root and
 * drives the shared ProgressInfoManager.Current dialog, checking it for cancellation. TryFindFile
 * searches every directory for a file.
 */
using MediaDevices;
using System;
using System.Linq;
using System.Windows;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Extensions
{
    public static class MediaDeviceExtensions
    {
        public static string GetModel(this MediaDevice device)
        {
            try
            {
                // Only null or empty values become null. A whitespace-only value passes the check
                // and is returned as an empty string after trimming. The other property getters
                // below follow the same pattern.
                return (!string.IsNullOrEmpty(device.Model) ? device.Model.Trim() : null);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.GetModel failed: {0}", ex),
                    "Error");
            }
            return null;
        }

        public static string GetDescription(this MediaDevice device)
        {
            try
            {
                return (!string.IsNullOrEmpty(device.Description) ? device.Description.Trim() : null);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.GetDescription failed: {0}", ex),
                    "Error");
            }
            return null;
        }

        public static string GetManufacturer(this MediaDevice device)
        {
            try
            {
                return (!string.IsNullOrEmpty(device.Manufacturer) ? device.Manufacturer.Trim() : null);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("MediDaviceExtenions.GetManufacturer failed: {0}", ex), "Error");
            }
            return null;
        }

        public static string GetFriendlyName(this MediaDevice device)
        {
            try
            {
                return (!string.IsNullOrEmpty(device.FriendlyName) ? device.FriendlyName.Trim() : null);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.GetFriendlyName failed: {0}", ex),
                    "Error");
            }
            return null;
        }

        /// <summary>
        /// If the name is taken, numbered variants are tried from 1 to 49. For example, for
        /// \GPX\route.gpx it tries \GPX\route(1).gpx, then \GPX\route(2).gpx, and so on. If all 49
        /// are taken, or the device throws, the result is null.
        /// </summary>
        public static string GetUniqueFilename(this MediaDevice device, string filePath)
        {
            try
            {
                // If the generated filename doesn't exist, we're done
                if (!device.FileExists(filePath))
                {
                    return filePath;
                }

                // Otherwise, we generate our own name
                for (int i = 1; i < 50; i++)
                {
                    // The number goes between the base name and the extension, so the extension is
                    // kept.
                    var filename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath),
                        string.Format("{0}({1}){2}", System.IO.Path.GetFileNameWithoutExtension(filePath), i,
                            System.IO.Path.GetExtension(filePath)));

                    if (!device.FileExists(filename))
                    {
                        return filename;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("MediDaviceExtenions.GetUniqueFilename failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// First checks the root's own subdirectories, then hands off to the recursive overload.
        /// With the default depth of 3, names are matched up to three levels below the root. The
        /// progress dialog is opened here and closed in finally on every exit path, including an
        /// early return.
        /// </summary>
        public static string TryFindDirectory(this MediaDevice device, string directoryToFind, int searchDepth = 3)
        {
            try
            {
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), Convert.ToInt32(false), 10, 1,
                    Resources.Progress_ReadingDirectories);

                var root = device.GetRootDirectory();
                var directories = root.EnumerateDirectories().ToList();
                // Names are compared without regard to case, and the full path of the first match
                // is returned.
                if (directories.Any(d => d.Name.Equals(directoryToFind, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return directories.First(d => d.Name.Equals(directoryToFind, StringComparison.InvariantCultureIgnoreCase))
                        .FullName;
                }

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                // The overload starts again at the root with the full depth, so the root's
                // children are searched once more before it descends.
                return TryFindDirectory(root, directoryToFind, searchDepth);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.TryFindDirectory failed: {0}", ex),
                    "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
            return null;
        }

        /// <summary>
        /// Each call checks one level and then recurses into each child with the depth reduced by
        /// one, so a depth of 0 ends that branch. Each call also opens the shared progress dialog
        /// sized to its own child count and closes it in finally.
        /// </summary>
        static string TryFindDirectory(MediaDirectoryInfo root, string directoryToFind, int searchDepth)
        {
            try
            {
                if (searchDepth > 0)
                {
                    var directories = root.EnumerateDirectories().ToList();
                    if (directories.Any(d =>
                        d.Name.Equals(directoryToFind, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return
                            root.EnumerateDirectories()
                                .First(d => d.Name.Equals(directoryToFind, StringComparison.InvariantCultureIgnoreCase))
                                .FullName;
                    }

                    // Only directories that are neither System nor Hidden are searched into,
                    // though a match at this level is found whatever its attributes.
                    var items = directories
                        .Where(d => !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.System) && !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.Hidden))
                        .ToList();

                    ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), Convert.ToInt32(false),
                        items.Count(), 0, Resources.Progress_FindDirectory);
                    foreach (var dir in items)
                    {
                        // The first non-null result is passed straight back up through every
                        // level, which ends the whole search.
                        var result = TryFindDirectory(dir, directoryToFind, searchDepth - 1);
                        if (result != null)
                        {
                            return result;
                        }

                        ProgressInfoManager.Current.ReportProgress(dir.FullName);
                        if (ProgressInfoManager.Current.Value >= ProgressInfoManager.Current.Maximum)
                        {
                            ProgressInfoManager.Current.SetMaximum(Convert.ToInt32(ProgressInfoManager.Current.Maximum / 2));
                        }

                        // Cancellation makes this level return null. The parent then reaches its
                        // own cancellation check, so the search unwinds level by level.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here only abandons this subtree. The caller gets null and moves on
                // to its next sibling directory.
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.TryFindDirectory failed: {0}", ex),
                    "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
            return null;
        }


        /// <summary>
        /// The filename is used as the search pattern across every directory on the device, and the
        /// first match's full path is returned. No matches gives null. Unlike TryFindDirectory, no
        /// progress dialog is shown.
        /// </summary>
        public static string TryFindFile(this MediaDevice device, string filename)
        {
            try
            {
                var foundFiles = device.GetRootDirectory().EnumerateFiles(filename, System.IO.SearchOption.AllDirectories).ToList();
                if (foundFiles != null && foundFiles.Count > 0)
                {
                    return foundFiles.First().FullName;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("MediDaviceExtenions.TryFindFile failed: {0}", ex),
                    "Error");
            }
            return null;
        }
    }
}
