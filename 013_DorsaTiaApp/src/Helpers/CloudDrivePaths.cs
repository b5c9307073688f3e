using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Shared cloud-drive detection + folder bootstrap for Instant Sharing.
/// <para>
/// OneDrive and iCloud are detected locally (OneDrive's settings override or environment variables,
/// iCloud's fixed ~/iCloudDrive folder). The enabled sharing folders are read from the settings.
/// </para>
/// </summary>
public static class CloudDrivePaths
{
    /// <summary>Detected (or user-overridden) OneDrive root, or null when OneDrive isn't installed/detectable.</summary>
    public static string? GetOneDriveRoot(ISettingsService settings)
    {
        // Detection failures are only traced; the caller gets null.
        try
        {
            // User override wins over auto-detection.
            string? configured = settings.Get<string?>("OneDriveRootDirectory", null);
            // A configured path is only used if it exists. Otherwise detection falls back to the
            // environment variables.
            if (!string.IsNullOrEmpty(configured) && Directory.Exists(configured))
            {
                return configured;
            }

            string? oneDrive = Environment.GetEnvironmentVariable("OneDrive");
            if (!string.IsNullOrEmpty(oneDrive) && Directory.Exists(oneDrive))
            {
                return oneDrive;
            }

            // Checked only when "OneDrive" is missing or points to a folder that does not exist.
            string? oneDriveConsumer = Environment.GetEnvironmentVariable("OneDriveConsumer");
            if (!string.IsNullOrEmpty(oneDriveConsumer) && Directory.Exists(oneDriveConsumer))
            {
                return oneDriveConsumer; // personal (consumer) accounts
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GetOneDriveRoot failed: {ex.Message}");
        }

        return null;
    }

    /// <summary>OneDrive\Dorsatia, created on demand. Null if OneDrive isn't present/writable.</summary>
    public static string? InstantSharingFolderOneDrive(ISettingsService settings)
    {
        string? root = GetOneDriveRoot(settings);
        // Also null when the root exists but the subfolder cannot be created.
        return root == null ? null : EnsureDirectory(Path.Combine(root, Tod));
    }

    /// <summary>Detected iCloud Drive ("iCloudDrive" under the user profile), or null when it isn't present.</summary>
    public static string? GetICloudRoot()
    {
        try
        {
            // Only this fixed folder under the user profile is checked; no other iCloud location
            // is probed.
            string libraryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "iCloudDrive");
            if (Directory.Exists(libraryPath))
            {
                return libraryPath;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GetICloudRoot failed: {ex.Message}");
        }

        return null;
    }

    /// <summary>Dorsatia in iCloud Drive (creates the folder if needed), or null if iCloud Drive
    /// isn't present.</summary>
    public static string? InstantSharingFolderICloudDrive()
    {
        string? root = GetICloudRoot();
        return root == null ? null : EnsureDirectory(Path.Combine(root, Tod));
    }

    /// <summary>
    /// Returns null instead of throwing, so callers treat an unwritable folder the same as a
    /// missing drive.
    /// </summary>
    private static string? EnsureDirectory(string path)
    {
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"EnsureDirectory failed ({path}): {ex.Message}");
            return null;
        }
    }

    private const string Tod = "Dorsatia";

    /// <summary>
    /// All enabled OneDrive/Google Drive/iCloud Drive sharing folders, as configured in the settings.
    /// </summary>
    public static List<string> EnabledSharingFolders(ISettingsService settings)
    {
        List<string> folders = new List<string>();
        // The order is fixed: OneDrive, Google Drive, iCloud Drive. Duplicate paths are not
        // removed.
        AddIfEnabled(settings, "InstantSharingOneDriveEnabled", "InstantSharingOneDrivePath", folders);
        AddIfEnabled(settings, "InstantSharingGoogleDriveEnabled", "InstantSharingGoogleDrivePath", folders);
        AddIfEnabled(settings, "InstantSharingICloudDriveEnabled", "InstantSharingICloudDrivePath", folders);
        return folders;
    }

    private static void AddIfEnabled(ISettingsService settings, string enabledKey, string pathKey, List<string> folders)
    {
        // A folder is added only when its enabled flag is set and its path is non-empty. The path
        // is not checked to exist here.
        if (!settings.Get<bool>(enabledKey, false))
        {
            return;
        }

        string? folder = settings.Get<string?>(pathKey, null);
        if (!string.IsNullOrEmpty(folder))
        {
            folders.Add(folder);
        }
    }

    /// <summary>
    /// Removes GPX files from the enabled sharing folders. For "Tracks" every file containing a track is
    /// removed, for "Routes" every file containing a route; any other item type removes all GPX files.
    /// Returns the number of files removed.
    /// </summary>
    public static int CleanupSharingFolders(ISettingsService settings, string itemType)
    {
        int removed = 0;
        List<string> folders = EnabledSharingFolders(settings);
        foreach (string folder in folders)
        {
            // Configured folders that no longer exist are skipped instead of raising an error.
            if (!Directory.Exists(folder))
            {
                continue;
            }

            // GetFiles takes a snapshot of the folder, so deleting files inside the loop does not
            // affect the listing.
            foreach (string file in Directory.GetFiles(folder, "*.gpx"))
            {
                // The match is case-sensitive; any value other than "Tracks" or "Routes" deletes
                // every GPX file.
                bool remove = itemType switch
                {
                    "Tracks" => ContainsGpxItem(file, tracks: true),
                    "Routes" => ContainsGpxItem(file, tracks: false),
                    _ => true,
                };
                if (!remove)
                {
                    continue;
                }

                try
                {
                    File.Delete(file);
                    // Only successful deletes are counted; a locked file is traced and skipped.
                    removed++;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Cleanup delete failed: {ex.Message}");
                }
            }
        }

        return removed;
    }

    private static bool ContainsGpxItem(string file, bool tracks)
    {
        try
        {
            using FileStream stream = File.OpenRead(file);
            using GpxReader reader = new GpxReader(stream);
            // Stops at the first matching object, so large files are only read as far as the first
            // match.
            while (reader.Read())
            {
                if (tracks && reader.ObjectType == GpxObjectType.Track)
                {
                    return true;
                }

                if (!tracks && reader.ObjectType == GpxObjectType.Route)
                {
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            // Unreadable file - keep it (better stale than deleting something we can't judge).
            Trace.WriteLine($"ContainsGpxItem failed ({file}): {ex.Message}");
        }

        // Reached when there is no match or the file could not be read; both cases keep the file.
        return false;
    }
}
