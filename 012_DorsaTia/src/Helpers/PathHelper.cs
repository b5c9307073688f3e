/*
 * Resolves the file and folder locations the application uses and, for most folders, creates the
 * folder as a side effect. Per-user data is placed under GetAppDataFolder, which re-reads the
 * DORSATIA_DATA_FOLDER variable on every call and otherwise uses Documents\Dorsatia.
 * Install-relative paths are built from GetStartupDir and, except the EULA folder, are only
 * combined and never created. Most folder getters pass their result through EnsureDirectoryExists,
 * so each call touches the file system, and a failed creation is logged rather than thrown.
 * Cloud-sharing folders come from saved settings, environment variables or a folder picker, and
 * are null when none of these yields a folder.
 */
using System;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    public class PathHelper
    {
        /// <summary>
        /// Environment variable read by GetAppDataFolder; because it is read on every call, every
        /// folder derived from the app data folder follows it, but the database files in the user
        /// profile do not.
        /// </summary>
        public const string DataFolderOverrideVariable = "DORSATIA_DATA_FOLDER";

        /// <summary>Returns true iff the file is contained in the directories of PATH system variable.</summary>
        /// <param name="fileName">The file to check.</param>
        public static bool ExistsOnPath(string fileName)
        {
            // Shares GetFullPath's lookup order, so a file in the current directory counts as
            // found even if it is on no PATH entry.
            return GetFullPath(fileName) != null;
        }

        /// <summary>Returns null iff file cannot be found on PATH</summary>
        /// <param name="fileName">The file to find.</param>
        /// <returns>Full path to the file.</returns>
        public static string GetFullPath(string fileName)
        {
            // The current working directory is checked before PATH, and only this branch turns a
            // relative name into a full path; for example, "ffmpeg.exe" in the working directory
            // yields its absolute path without PATH being read.
            if (File.Exists(fileName))
                return Path.GetFullPath(fileName);

            // PATH entries are tried in their listed order and the first directory holding the
            // file wins, so an earlier entry shadows later copies with the same name.
            var path = Environment.GetEnvironmentVariable("PATH");
            var paths = path.Split(Path.PathSeparator);
            foreach (var directory in paths)
            {
                // Path.Combine returns fileName unchanged when it is rooted, so an absolute name
                // that does not exist is simply probed again in each iteration.
                var full = Path.Combine(directory, fileName);
                if (File.Exists(full))
                    return full;
            }
            // not found, return null
            return null;
        }
    
        /// <summary>
        /// Gets folder containing end user license agreement.
        /// </summary>
        public static string GetEulaFolder()
        {
            // This is the only install-relative folder that is created if missing; the other
            // Assets and Settings getters only combine paths.
            return EnsureDirectoryExists(Path.Combine(GetAssetsFolder(), "EULA"));
        }

        public static string GetSurfaceDataFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "SurfaceData"));
        }

        public static string GetAidenDirectory()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Aiden"));
        }

        public static string GetAidenJsonFilename()
        {
            // Only the Aiden directory is created; the JSON file itself is neither created nor
            // checked.
            return Path.Combine(GetAidenDirectory(), "Aiden.json");
        }

        public static string GetAiRoutingDirectory()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "AiPrompts"));
        }

        public static string GetAiRoutingLastResultFilename()
        {
            return Path.Combine(GetAiRoutingDirectory(), "AiRoutingLastResult.html");
        }

        public static string GetWindowPositionsFilename()
        {
            // The file sits in the per-user Settings folder, which GetUserSettingsFolder creates;
            // the file itself may not exist yet.
            return Path.Combine(GetUserSettingsFolder(), "WindowPositions.json");
        }

        public static string GetPOISnapshotFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "POI-Snapshots"));
        }

        public static string GetColorPaletteFilename()
        {
            return Path.Combine(GetUserSettingsFolder(), "ColorPalette.json");
        }

        public static string GetDatabaseFavoritesFilename()
        {
            // Stored in the Cache folder rather than the user settings folder, so moving or
            // clearing Cache also affects this file.
            return Path.Combine(GetGpxCache(), "DatabaseFavorites.json");
        }

        public static string GetAutoSettingsFilename()
        {
            return Path.Combine(GetGpxCache(), "AutoSettings.tds");
        }

        public static string GetWebView2UserDataFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "WebView2"));
        }

        public static string GetDefaultDatabaseFilename()
        {
            // Built from the user profile directly, not from GetAppDataFolder, so
            // DORSATIA_DATA_FOLDER does not move the database or its log file.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DorsaTia.GpxDataModel.mdf");
        }

        public static string GetDefaultDatabaseLogFilename()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DorsaTia.GpxDataModel_log.ldf");
        }

        /// <summary>
        /// Gets the app data folder.
        /// If the DORSATIA_DATA_FOLDER environment variable is set, that folder is used
        /// instead of Documents\Dorsatia.
        /// </summary>
        public static string GetAppDataFolder()
        {
            // A null or empty value counts as unset. Any other value is used exactly as given and
            // created if missing; a relative value is resolved against the current working
            // directory.
            var overridden = Environment.GetEnvironmentVariable(DataFolderOverrideVariable);
            if (!string.IsNullOrEmpty(overridden))
            {
                return EnsureDirectoryExists(overridden);
            }

            // Without the override this is Documents\Dorsatia, created on first use and checked
            // again on every later call.
            return EnsureDirectoryExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Dorsatia"));
        }

        /// <summary>
        /// Gets the Regions folder under "Dorsatia".
        /// </summary>
        public static string GetRegionsFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Regions"));
        }

        /// <summary>
        /// Gets the Cache folder under "Dorsatia".
        /// </summary>
        public static string GetGpxCache()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Cache"));
        }
        
        public static string GetTerrain3DFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Terrain3D"));
        }

        /// <summary>
        /// Gets the offline-map root folder — the folder that contains the offline-maps
        /// configuration file (OfflineMaps.json) and the per-region sub-folders.
        /// </summary>
        /// <remarks>
        /// An explicit <see cref="Settings.OfflineMapsFolderOverride"/> takes precedence. If it
        /// cannot be used, the default folder "Offline Maps" under "Dorsatia" is used.
        /// </remarks>
        public static string GetOfflineMapsFolder()
        {
            try
            {
                // The catch below handles failures in reading this setting. EnsureDirectoryExists
                // logs instead of throwing, so a non-blank override is returned even when the
                // folder could not be created.
                string chosen = Settings.Default.OfflineMapsFolderOverride;
                if (!string.IsNullOrWhiteSpace(chosen))
                {
                    return EnsureDirectoryExists(chosen);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"PathHelper.GetOfflineMapsFolder: eigener Ordner nicht nutzbar: {exception}", "Warning");
            }

            // Default used when the override is blank or whitespace, or when reading it threw.
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Offline Maps"));
        }

        /// <summary>Is the maps folder currently reachable?</summary>
        public static bool IsOfflineMapsFolderAvailable()
        {
            try
            {
                // GetOfflineMapsFolder has already tried to create the folder, so this is false
                // mainly when that creation failed, for example on a drive that is not connected.
                return Directory.Exists(GetOfflineMapsFolder());
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"PathHelper.IsOfflineMapsFolderAvailable failed: {exception}", "Warning");
                return false;
            }
        }
        /// <summary>
        /// Gets the offline-map folder of one region.
        /// </summary>
        public static string GetOfflineMapRegionFolder(string regionId)
        {
            // The region folder is not created. If regionId is rooted, Path.Combine returns
            // regionId alone, ignoring the maps root.
            return Path.Combine(GetOfflineMapsFolder(), regionId);
        }

        /// <summary>
        /// Gets the offline-map configuration file (OfflineMaps.json) in the offline-map root folder.
        /// </summary>
        public static string GetOfflineMapsConfigurationFile()
        {
            // The configuration file follows the same override as the maps root, so changing the
            // override moves both the file and the region folders.
            return Path.Combine(GetOfflineMapsFolder(), "OfflineMaps.json");
        }

        /// <summary>
        /// Gets the folder with the warning sounds — under
        /// "Dorsatia\WarningSounds".
        /// </summary>
        public static string GetWarningSoundsFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "WarningSounds"));
        }
        
        public static string GetMapCache()
        {
			// Parent of the OSM cache; GetOpenstreetMapCache calls this first so that CachedMaps
			// exists before OSM is created inside it.
			return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "CachedMaps"));
        }

        public static string GetOpenstreetMapCache()
        {
            return EnsureDirectoryExists(Path.Combine(GetMapCache(), "OSM"));
        }

        public static string GetVideoTemp()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "VideoTemp"));
        }

        public static string GetFFMPEGFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "FFMPEG"));
        }

        /// <summary>
        /// Gets a directory where small amounts of temp files can be stored, like zoomed GIF images
        /// </summary>
        /// <returns></returns>
        public static string GetTempFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Temp"));
        }

        public static string GetTestToolFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "USB-TestTool"));
        }

        /// <summary>
        /// Gets the directory where the application is installed.
        /// </summary>
        public static string GetStartupDir()
        {
            // Directory of the assembly holding this class, which is the base for Assets, Examples
            // and Settings below.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Gets the Assets folder.
        /// </summary>
        public static string GetAssetsFolder()
        {
            return Path.Combine(GetStartupDir(), "Assets");
        }

        public static string GetWOMOAssetsFolder()
        {
            return Path.Combine(GetAssetsFolder(), "WOMO");
        }

        public static string GetExamplesTargetFolder()
        {
            // Unlike most app-data getters, this folder is not created here, so callers must
            // create it before writing into it; the same applies to the Tutorials target.
            return Path.Combine(GetAppDataFolder(), "Examples");
        }

        public static string GetTutorialsTargetFolder()
        {
            return Path.Combine(GetAppDataFolder(), "Tutorials");
        }

        /// <summary>
        /// Gets the Examples folder.
        /// </summary>
        public static string GetExamplesSourceFolder()
        {
            return Path.Combine(GetStartupDir(), "Examples");
        }

        public static string GetExportRouteSettingsUserFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetUserSettingsFolder(), "ExportRouteSettings"));
        }

        public static string GetRouteExportSettingsFilename()
        {
            return Path.Combine(GetExportRouteSettingsUserFolder(),"ExportRouteSettingsV6.json" );
        }

        public static string GetExportRouteSettingsExamplesFolder()
        {
            // The relative part uses a backslash literal, so this path assumes Windows separators.
            return Path.Combine(GetStartupDir(), @"Assets\ExportRouteSettings");
        }

        public static string GetTutorialsSourceFolder()
        {
            return Path.Combine(GetStartupDir(), @"Assets\Tutorials");
        }

        /// <summary>
        /// Gets the settings folder. Contains default application settings, like icons, profiles
        /// </summary>
        public static string GetSettingsFolder()
        {
            return Path.Combine(GetStartupDir(), "Settings");
        }

        /// <summary>
        /// Gets the user settings folder.
        /// </summary>
        public static string GetUserSettingsFolder()
        {
            // Holds the per-user JSON files (window positions, color palette) and the
            // ExportRouteSettings subfolder, which is distinct from the read-only Settings folder
            // under the install directory.
            return EnsureDirectoryExists(Path.Combine(Path.Combine(GetAppDataFolder(), "Settings")));
        }

        public static string GetIconFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Icons"));
        }

        public static string GetGarageFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Garage"));
        }

        public static string GetGarageIconsFolder()
        {
            // Directory.CreateDirectory creates every missing level, so Garage and Garage\Icons
            // are both created by this single call.
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), @"Garage\Icons"));
        }

        public static string GetRoutingProfilesFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "RoutingProfiles"));
        }

        public static string GetRoutingProfilesIconFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), @"RoutingProfiles\Icons"));
        }

        public static string GetVehicleFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "Vehicle"));
        }

        public static string GetMyMotorcycleFolder()
        {
            // GetIconFolder creates Icons first, and then this call creates the subfolder inside
            // it.
            return EnsureDirectoryExists(Path.Combine(GetIconFolder(), "My Motorcycle"));
        }

        /// <summary>
        /// Gets the slide show folder.
        /// </summary>
        public static string GetSlideShowFolder()
        {
            // When the setting is null or empty it is set to My Pictures in memory; this method
            // does not call Save, and it does not check that the returned folder exists.
            if (string.IsNullOrEmpty(Settings.Default.SlideShowDirectory))
            {
                Settings.Default.SlideShowDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            return Settings.Default.SlideShowDirectory;
        }

        /// <summary>
        /// Gets the Poi Icon folder. It is located under Documents/<c>Dorsatia</c>/Icons/POI.
        /// </summary>
        public static string GetPoiIconsFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetIconFolder(), "POI"));
        }

        /// <summary>
        /// Gets the OneDrive folder.
        /// </summary>
        /// <returns>The <c>OneDrive</c> folder or <c>null</c> iff folder not found.</returns>
        public static string GetOneDriveFolder()
        {
            try
            {
                // Lookup order: a saved setting that still exists, then the OneDrive and
                // OneDriveConsumer variables, whose values are returned without an existence
                // check, and finally a folder picker shown to the user.
                if (!string.IsNullOrEmpty(Settings.Default.OneDriveRootDirectory) && Directory.Exists(Settings.Default.OneDriveRootDirectory))
                {
                    return Settings.Default.OneDriveRootDirectory;
                }

                string folder = Environment.GetEnvironmentVariable("OneDrive");
                if (!string.IsNullOrEmpty(folder))
                {
                    return folder;
                }

                folder = Environment.GetEnvironmentVariable("OneDriveConsumer");
                if (!string.IsNullOrEmpty(folder))
                {
                    return folder;
                }

                var dialog = new CommonOpenFileDialog
                                 {
                                     Title = DorsaTia.Properties.Resources.Title_SelectOneDriveDirectory,
                                     IsFolderPicker = true,
                                 };

                if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
                {
                    // Every "\Dorsatia" in the picked path is removed (case-sensitive), so picking
                    // C:\Users\x\OneDrive\Dorsatia yields C:\Users\x\OneDrive, matching the
                    // subfolder that InstantSharingFolderOneDrive appends.
                    var directory = dialog.FileName.Replace(@"\Dorsatia", "");
                    if (!Directory.Exists(directory))
                    {
                        return null;
                    }

                    // Only an existing picked folder is stored, so later calls return it from the
                    // first branch without showing the picker again. Cancelling the picker or any
                    // exception ends in null.
                    return Settings.Default.OneDriveRootDirectory = directory;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"GetOneDriveFolder failed: {exception}", "Error");
            }

            return null;
        }

        public static string InstantSharingFolderOneDrive()
        {
            var oneDrive = GetOneDriveFolder();
            if (string.IsNullOrEmpty(oneDrive))
            {
                return null;
            }

            // The Dorsatia subfolder is created under the resolved root, even when that root came
            // from an environment variable that was never checked.
            return EnsureDirectoryExists(Path.Combine(oneDrive, "Dorsatia"));
        }

        public static string SynchronizeAllDefaultFolderOneDrive()
        {
            var directory = GetOneDriveFolder();
            if (directory == null)
                return null;
            // The second GetOneDriveFolder call normally resolves without a prompt, because a
            // picked folder was already stored by the first call and environment variables are
            // simply re-read.
            var result = EnsureDirectoryExists(Path.Combine(GetOneDriveFolder(), "Dorsatia - SyncAll"));

            return result;
        }

        /// <summary>
        /// Gets the Google Drive instant sharing Folder.
        /// </summary>
        /// <returns>The <c>Google Drive</c> folder or <c>null</c> iff folder not found.</returns>
        public static string InstantSharingFolderGoogleDrive()
        {
            try
            {
                // Unlike OneDrive, this always shows the picker and never stores the choice, so
                // each call prompts the user again.
                var dialog = new CommonOpenFileDialog
                                 {
                                     Title = DorsaTia.Properties.Resources.Text_SelectFolder,
                                     IsFolderPicker = true,
                                     InitialDirectory = "Dorsatia"
                                 };

                if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
                {
                    if (!Directory.Exists(dialog.FileName))
                    {
                        return null;
                    }

                    // The picked folder is returned unchanged, with no Dorsatia subfolder
                    // appended.
                    return dialog.FileName;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"InstantSharingFolderGoogleDrive failed: {exception}", "Error");
            }
            return null;
        }

        public static string InstantSharingFolderICloudDrive()
        {
            try
            {
                // Only the iCloudDrive folder directly under the user profile is checked; if it is
                // absent the result is null and nothing is created.
                var iCloud = GetICloudDriveDirectory();
                if (!string.IsNullOrEmpty(iCloud) && Directory.Exists(iCloud))
                {
                    return EnsureDirectoryExists(Path.Combine(iCloud, "Dorsatia"));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"InstantSharingFolderICloudDrive failed: {exception}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Testet, ob das Verzeichnis vorhanden ist - wenn nicht, wird es erstellt. Liefert das gleiche
        /// Verzeichnis zurück (zum bequemen Inline-Einsatz). Wirft nicht bei Zugriffsfehlern — die werden
        /// per Trace.WriteLine protokolliert und das Verzeichnis trotzdem zurückgeliefert.
        /// </summary>
        public static string EnsureDirectoryExists(string directory)
        {
            try
            {
                // A null directory makes CreateDirectory throw; the catch logs it and null is
                // returned. Missing parent levels are created along with the target.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"PathHelper.EnsureDirectoryExists failed: {exception}", "Error");
            }

            // The input is returned even when creation failed, so callers that need the folder
            // must still handle later I/O errors.
            return directory;
        }

        private static string GetICloudDriveDirectory()
        {
            try
            {
                // Returns a path only if the folder already exists, which lets callers treat null
                // as iCloud Drive not being installed.
                var iCloud = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "iCloudDrive");
                if (Directory.Exists(iCloud))
                {
                    return iCloud;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"PathHelpder.GetICloudDriveDirectory: Cannot determine Google Drive location. Error: {exception}", "Error");
            }

            return null;
        }

        public static string GetFolderProgramsX86()
        {
            // An 8-byte IntPtr means a 64-bit process; PROCESSOR_ARCHITEW6432 is set for a 32-bit
            // process under WOW64. Either case means a 64-bit OS, where the x86 programs folder is
            // separate.
            if (8 == IntPtr.Size
                || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                // 64 bit process, or 32 bit program running on 64 bit OS
                var pathx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                // Null is returned instead of a folder that does not exist, so callers must handle
                // null.
                if (Directory.Exists(pathx86))
                    return pathx86;
                else
                    return null;
            }
            else
            {
                // 32 bit OS
                var path = Environment.GetEnvironmentVariable("ProgramFiles");
                if (Directory.Exists(path))
                    return path;
                else
                    return null;
            }
        }

        /// <summary>
        /// Liefert das übergebene Verzeichnis, wenn es existiert; sonst das Documents-Verzeichnis.
        /// Gedacht als <c>InitialDirectory</c> für Datei-Dialoge.
        /// </summary>
        public static string GetDirectoryOrDefault(string directory)
        {
            // A null or missing directory makes Directory.Exists false, so Documents is returned
            // instead.
            if (Directory.Exists(directory))
                return directory;

            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

    }
}
