/*
 * Holds the user's profile mode and display name, derives a title suffix from the name, and
 * exposes one boolean per mode so views can bind to each mode separately.
 */
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class UserProfileViewModel : ViewModelBase
    {
        #region Private Variables

        private UserProfileModeEnum mode;
        private string displayName;
        private string applicationTitle;

        #endregion

        #region Public Properties

        public UserProfileModeEnum Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.SetProperty(ref this.mode, value, nameof(this.Mode));
                // These three notifications run on every set, whether or not Mode actually
                // changed.
                this.OnPropertyChanged(nameof(this.IsBeginner));
                this.OnPropertyChanged(nameof(this.IsAdvanced));
                this.OnPropertyChanged(nameof(this.IsExpert));
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.SetProperty(ref this.displayName, value, nameof(this.DisplayName));
            }
        }

        public string ApplicationTitle
        {
            get
            {
                return this.applicationTitle;
            }
            set
            {
                this.SetProperty(ref this.applicationTitle, value, nameof(this.ApplicationTitle));
            }
        }

        /// <summary>
        /// IsBeginner, IsAdvanced and IsExpert have their change notification raised by the
        /// Mode setter, so bindings see them update whenever Mode is set.
        /// </summary>
        public bool IsBeginner
        {
            get
            {
                // When Mode holds Beginner, Advanced or Expert, exactly one of the three flags is
                // true; for any other enum value all three are false.
                return this.Mode == UserProfileModeEnum.Beginner;
            }
        }

        public bool IsAdvanced
        {
            get
            {
                return this.Mode == UserProfileModeEnum.Advanced;
            }
        }

        public bool IsExpert
        {
            get
            {
                return this.Mode == UserProfileModeEnum.Expert;
            }
        }
        #endregion

        #region Public Methods

        public UserProfileViewModel(UserProfileModeEnum mode, string displayName)
        {
            this.Mode = mode;
            this.DisplayName = displayName;
            // Built once from the display name during construction, so a later DisplayName change
            // does not update it. "Guest" gives "  - (Guest)", and a null name gives "  - ()"
            // because concatenation treats null as empty.
            this.ApplicationTitle = "  - (" + this.DisplayName + ")";
        }
        #endregion
    }
}
