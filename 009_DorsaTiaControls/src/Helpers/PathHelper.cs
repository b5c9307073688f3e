using System;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.Controls.Helpers
{
    /// <summary>
    /// The folder this library needs, built the same way as the program's PathHelper
    /// (DorsaTia.Helpers.PathHelper), so both use the same SurfaceData folder.
    /// </summary>
    internal static class PathHelper
    {
        private const string DataFolderOverrideVariable = "DORSATIA_DATA_FOLDER";

        public static string GetSurfaceDataFolder()
        {
            return EnsureDirectoryExists(Path.Combine(GetAppDataFolder(), "SurfaceData"));
        }

        /// <summary>
        /// Documents\Dorsatia, or the folder named by the DORSATIA_DATA_FOLDER environment variable.
        /// </summary>
        private static string GetAppDataFolder()
        {
            var overridden = Environment.GetEnvironmentVariable(DataFolderOverrideVariable);
            if (!string.IsNullOrEmpty(overridden))
            {
                return EnsureDirectoryExists(overridden);
            }

            return EnsureDirectoryExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Dorsatia"));
        }

        /// <summary>
        /// Creates the directory when missing and returns it; a failure is traced, not thrown.
        /// </summary>
        private static string EnsureDirectoryExists(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"PathHelper.EnsureDirectoryExists failed: {exception}", "Error");
            }

            return directory;
        }
    }
}
