/*
 * Reports the executing assembly's version and compares it with the version stored in the
 * application settings at the last run. Each of the three comparisons returns false when no
 * version is stored. UpdateLastRunVersion stores and saves the current version, so the comparisons
 * give a meaningful answer only before it is called.
 */
using System;
using System.IO;
using System.Reflection;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    public class VersionHelper
    {
        public static string GetDisplayText()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        public static string GetDisplayTextWightAppPrefix()
        {
            return "TD-" + GetDisplayText();
        }

        public static bool HasPreviousInstallation()
        {
            // An existing user settings folder counts as a previous installation even when no
            // version was stored.
            if(Directory.Exists(PathHelper.GetUserSettingsFolder()))
            {
                return true;
            }
            return !string.IsNullOrEmpty(Settings.Default.LastRunVersion);
        }

        public static bool WasPreviousVersionDifferent()
        {
            Version lastRunVersion = GetLastRunVersion();
            Version currentVersion = GetCurrentVersion();
            // With no stored version, such as on a first run, every comparison reports false.
            if (lastRunVersion == null)
            {
                return false;
            }
            // The Version operators compare major, minor, build and revision in that order.
            return lastRunVersion != currentVersion;
        }

        public static bool WasPreviousVersionOlder()
        {
            Version lastRunVersion = GetLastRunVersion();
            Version currentVersion = GetCurrentVersion();
            if (lastRunVersion == null)
            {
                return false;
            }
            return lastRunVersion < currentVersion;
        }

        public static bool WasPreviousVersionNewer()
        {
            Version lastRunVersion = GetLastRunVersion();
            Version currentVersion = GetCurrentVersion();
            if (lastRunVersion == null)
            {
                return false;
            }
            return lastRunVersion > currentVersion;
        }

        public static void UpdateLastRunVersion()
        {
            Settings.Default.LastRunVersion = GetCurrentVersion().ToString();
            Settings.Default.Save();
        }

        private static Version GetLastRunVersion()
        {
            string versionString = Settings.Default.LastRunVersion;
            if (string.IsNullOrEmpty(versionString))
            {
                return null;
            }
            // The Version constructor throws on text it cannot parse, and this method does not
            // catch it.
            return new Version(versionString);
        }

        private static Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
