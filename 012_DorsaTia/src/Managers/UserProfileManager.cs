/*
 * Holds the single user profile selection (Beginner, Advanced or Expert) and keeps it in step with
 * Settings.Default.SelectedUserProfile. The constructor reads the stored value, turning a legacy 0
 * into Beginner, and falls back to the first profile when no mode matches. Each assignment to
 * UserProfile is written back to settings through the OnPropertyChanged override. The IsEnabled
 * overloads compare a required level's integer value with the current mode's, so a profile unlocks
 * every level whose value is not above its own.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;


namespace DorsaTia.Managers
{
    /// <summary>
    /// Class that manages all user profiles to ease onboarding curve of new users
    /// </summary>
    public class UserProfileManager : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// These are the only names IsEnabled(string) accepts; any other name returns false.
        /// </summary>
        public const string UserProfile_Beginner = "Beginner";
        public const string UserProfile_Advanced = "Advanced";
        public const string UserProfile_Expert = "Expert";

        private ObservableCollection<UserProfileViewModel> userProfiles;
        private UserProfileViewModel userProfile;
        private static UserProfileManager current;

        #endregion Fields

        #region Properties

        public ObservableCollection<UserProfileViewModel> UserProfiles
        {
            get
            {
                if (userProfiles == null)
                {
                    // Built once, in Beginner, Advanced, Expert order, so First() elsewhere gives
                    // Beginner.
                    userProfiles = new ObservableCollection<UserProfileViewModel>();
                    userProfiles.Add(new UserProfileViewModel(UserProfileModeEnum.Beginner, Resources.UserProfiles_Beginner));
                    userProfiles.Add(new UserProfileViewModel(UserProfileModeEnum.Advanced, Resources.UserProfiles_Advanced));
                    userProfiles.Add(new UserProfileViewModel(UserProfileModeEnum.Expert, Resources.UserProfiles_Expert));
                }

                return userProfiles;
            }
        }

        public UserProfileViewModel UserProfile
        {
            get
            {
                return userProfile;
            }
            set
            {
                // The OnPropertyChanged override below saves the new mode to settings.
                SetProperty(ref userProfile, value);
            }
        }

        public static UserProfileManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new UserProfileManager();
                }

                return current;
            }
        }

        #endregion Properties

        #region Constructors

        private UserProfileManager()
        {
            try
            {
                // Legacy support
                if (Settings.Default.SelectedUserProfile == 0)
                {
                    // A stored 0 is replaced with Beginner, and profile selection is switched on.
                    Settings.Default.SelectedUserProfile = (int)UserProfileModeEnum.Beginner;
                    Settings.Default.IsSelectUserProfileEnabled = true;
                }

                // Looks up the profile whose mode's integer value equals the stored setting.
                UserProfile = UserProfiles.FirstOrDefault(p => (int)p.Mode == Settings.Default.SelectedUserProfile);
                if (UserProfile == null)
                {
                    // A stored value that matches no profile falls back to Beginner, both in
                    // memory and in settings.
                    UserProfile = UserProfiles.First();
                    Settings.Default.SelectedUserProfile = (int)UserProfileModeEnum.Beginner;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UserProfileManager failed to initialize: {0}", ex), "Error");
            }
        }

        #endregion Constructors

        #region Methods

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(UserProfile))
            {
                // update the user setting
                Settings.Default.SelectedUserProfile = (int)(UserProfile?.Mode ?? UserProfileModeEnum.Beginner);
            }

            base.OnPropertyChanged(propertyName);
        }

        public bool IsEnabled(string displayName)
        {
            switch (displayName)
            {
                case UserProfile_Beginner:
                    // True when the named level's integer value is at most the current mode's.
                    return (int)UserProfileModeEnum.Beginner <= (int)UserProfile.Mode;
                case UserProfile_Advanced:
                    return (int)UserProfileModeEnum.Advanced <= (int)UserProfile.Mode;
                case UserProfile_Expert:
                    return (int)UserProfileModeEnum.Expert <= (int)UserProfile.Mode;
                default:
                    return false;
            }
        }

        public bool IsEnabled(UserProfileModeEnum mode)
        {
            return (int)mode <= (int)UserProfile.Mode;
        }

        public void SwitchUserProfile(UserProfileModeEnum mode)
        {
            // First throws InvalidOperationException if no profile in the list has the given mode.
            UserProfile = UserProfiles.First(p => p.Mode == mode);
        }

        #endregion Methods
    }
}
