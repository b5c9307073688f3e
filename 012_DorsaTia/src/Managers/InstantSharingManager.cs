/*
 * Gathers the folders that instant sharing writes to from the three enabled-flag and location
 * pairs in the application settings. The overall enabled flag is read from the current main view
 * model instead.
 */
using System.Collections.Generic;
using DorsaTia.Extensions;

namespace DorsaTia.Managers
{
    public class InstantSharingManager
    {
        public static bool IsInstantSharingEnabled
        {
            get => DorsaTia.ViewModels.MainViewModel.Current.IsInstantSharingEnabled;
        }

        public static List<string> Folders 
        { 
            get
            {
                // A new list is built on every read, so changing it does not touch the settings.
                // It is empty when no service is both enabled and given a path.
                List<string> folders = new();

                // A location is added only when its flag is set and its path is not empty. The
                // order follows the three checks below.
                if (Properties.Settings.Default.IsInstantSharingEnabledOneDrive)
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.InstantSharingLocationOneDrive))
                        folders.Add(Properties.Settings.Default.InstantSharingLocationOneDrive);

                if (Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive)
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.InstantSharingLocationGoogleDrive))
                        folders.Add(Properties.Settings.Default.InstantSharingLocationGoogleDrive);

                if (Properties.Settings.Default.IsInstantSharingEnabledICloudDrive)
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.InstantSharingLocationICloudDrive))
                        folders.Add(Properties.Settings.Default.InstantSharingLocationICloudDrive);

                return folders;
            }
        }

    }
}
