/*
 * Shows the stored license key's details and the saved user credentials on a wizard page, and lets
 * the user change the user name, email or password one at a time. RefreshAsync loads the
 * credentials from application settings and the key from LicenseManager through the property
 * setters. The OnPropertyChanged override then runs the license or user lookup before it notifies
 * bindings. Each change command is enabled only while its own field differs from the saved
 * setting, the other two match it, and all three pass validation. On server success a command
 * writes all three values back to settings, then re-runs the user check.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using DorsaTia.Commands;
    using DorsaTia.Contracts;
    using DorsaTia.CustomControls;
    using DorsaTia.Exceptions;
    using DorsaTia.Extensions;
    using DorsaTia.Managers;
    using DorsaTia.Properties;

    /// <summary>
    /// Wizard page whose previous page is LicenseUtilityCredentialsViewModel; it keeps no state of
    /// its own beyond the bound fields below.
    /// </summary>
    public class LicenseUtilityPasswordViewModel : ViewModelBase, IWizardPage
    {
        #region private members

        /// <summary>
        /// Holds the key after LicenseUtilityCommon.TrimLicenseKey, not the raw text the user
        /// typed.
        /// </summary>
        private string licenseKey;
        private bool isLicenseKeyValid;
        private string licenseDetails;
        private string licenseRemainingDaysDisplayText;
        /// <summary>
        /// Copied from LicenseManager.Current.DaysRemaining, and only when the key is valid.
        /// </summary>
        private int? licenseRemainingDays;

        private string userName;
        private string email;
        private string password;

        /// <summary>
        /// Set to true only when the server answers "Valid" for a user whose UserInfo is missing or
        /// carries a creation date.
        /// </summary>
        private bool isUserDataValid;
        private string userDetails;

        /// <summary>
        /// Each command is created on the first read of its property and then reused, so bindings
        /// always see the same instance.
        /// </summary>
        private ICommand changeUserNameCommand;
        private ICommand changeEmailCommand;
        private ICommand changePasswordCommand;

        #endregion

        #region properties

        public DorsaTia.ViewModels.MainViewModel MainViewModel { get; }

        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        #endregion
        #region constructors

        /// <summary>
        /// The parent must not be null, since its MainViewModel is read straight away.
        /// </summary>
        public LicenseUtilityPasswordViewModel(LicenseUtilityMainViewModel parentViewModel) : base()
        {
            this.ParentViewModel = parentViewModel;
            this.MainViewModel = parentViewModel.MainViewModel;
        }

        #endregion
        #region IWizardPage implementation

        /// <summary>
        /// Values go through the setters rather than the fields, so OnPropertyChanged can start the
        /// user and license lookups. Because that override is async void, the completed task
        /// returned here does not wait for those lookups to finish.
        /// </summary>
        Task IWizardPage.RefreshAsync()
        {
            this.UserName = Settings.Default.UserName;
            this.Email = Settings.Default.Email;
            this.Password = Settings.Default.Password;

            this.LicenseKey = LicenseManager.Current.GetLicenseKey();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is saved here; credentials are persisted only by the change commands through
        /// SaveUserData.
        /// </summary>
        Task IWizardPage.SaveChanges()
        {
            return Task.CompletedTask;
        }

        Type IWizardPage.GetPreviousView()
        {
            return typeof(LicenseUtilityCredentialsViewModel);
        }

        /// <summary>
        /// Writes all three values and persists them with Save(). It is called only after the
        /// server reports no error, so the stored settings follow the accepted server state.
        /// </summary>
        private void SaveUserData()
        {
            Settings.Default.UserName = UserName;
            Settings.Default.Email = Email;
            Settings.Default.Password = Password;
            Settings.Default.Save();
        }

        /// <summary>
        /// Each branch awaits its lookup before base.OnPropertyChanged runs, so bindings learn of
        /// the changed property only after the details are refreshed. Properties without a branch,
        /// such as LicenseDetails, go straight to the base call.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.LicenseKey))
            {
                await this.RefreshLicenseDetails(this.LicenseKey);
            }

            if (propertyName == nameof(this.UserName))
            {
                LicenseUtilityCommon.IsUserNameValid(this.UserName);

                await this.RefreshUserDetails();
            }

            if (propertyName == nameof(this.Email))
            {
                LicenseUtilityCommon.IsEmailValid(this.Email);

                await this.RefreshUserDetails();
            }

            if (propertyName == nameof(this.Password))
            {
                LicenseUtilityCommon.IsPasswordValid(this.Password);

                await this.RefreshUserDetails();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// An invalid key sets IsLicenseKeyValid to false and shows one hint when empty or two
        /// hints when text was entered. It then returns early, so LicenseRemainingDays and
        /// LicenseRemainingDaysDisplayText keep their earlier values.
        /// </summary>
        private async Task RefreshLicenseDetails(string licenseKey)
        {
            StringBuilder details;

            if (!LicenseManager.Current.IsLicenseKeyValid(licenseKey))
            {
                IsLicenseKeyValid = false;
                if (string.IsNullOrEmpty(licenseKey))
                {
                    LicenseDetails = Resources.Text_EnterValidLicenseKey;
                }
                else
                {
                    LicenseDetails = Resources.Text_EnterValidLicenseKey + Environment.NewLine + Resources.Text_EnsureCorrectLicenseKey;
                }

                return;
            }

            // Validity is queried again and stored; the else branch further down clears the
            // details if this second query reports false.
            this.IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);

            DateTime? licenseCreateDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
            int? licenseValidDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
            int? licenseSerialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);

            // The remaining days come from the manager's current state, not from the key passed
            // in.
            this.LicenseRemainingDays = LicenseManager.Current.DaysRemaining;

            if (this.IsLicenseKeyValid)
            {
                details = new StringBuilder();
                // Relies on GetLicenseCreateDate returning a value for a key that passed
                // validation; Value throws InvalidOperationException on a null date.
                details.AppendLine(Resources.Text_LicenseCreatedAt + ": " + licenseCreateDate.Value.ToShortDateString());
                details.AppendLine(string.Format("{0}: {1}", Resources.Text_SerialNumber, licenseSerialNumber));
                // For 365 valid days with 120 left this gives "{Duration}: 365 {Days} -
                // {RemainingDays}: 120". A null count formats as an empty string.
                this.LicenseRemainingDaysDisplayText = string.Format("{0}: {1} {2} - {3}: {4}", Resources.Text_Duration, licenseValidDays, Resources.Text_Days, Resources.Text_RemainingDays, this.LicenseRemainingDays);

                // Registration lines are added only when the response has no error, has
                // LicenseInfo, and InstalledAt parses as a date. Otherwise the remaining-days text
                // appears only in LicenseRemainingDaysDisplayText, not in the details.
                LicenseResponse licenseResponse = await LicenseManager.Current.GetRegistrationDateAsync(licenseKey, false);
                if (licenseResponse != null && licenseResponse.HasError == false && licenseResponse.LicenseInfo != null && DateTime.TryParse(licenseResponse.LicenseInfo.InstalledAt, out DateTime installationDate))
                {
                    details.AppendLine(Resources.Text_RegisteredAt + ": " + installationDate.ToShortDateString());
                    details.AppendLine(this.LicenseRemainingDaysDisplayText ?? "");
                    details.AppendLine(Resources.Text_ReRegistrationIsNotPossible ?? "");
                }

                // Trim drops the line break left by the last AppendLine.
                this.LicenseDetails = details.ToString().Trim();
            }
            else
            {
                this.LicenseDetails = null;
                this.LicenseRemainingDaysDisplayText = null;
            }
        }

        /// <summary>
        /// Clears the result first, so an earlier user's details never stay visible while the check
        /// runs or after it fails. Local validation is checked before any server call, and an
        /// invalid field returns with both values cleared.
        /// </summary>
        private async Task RefreshUserDetails()
        {
            UserResponse response;

            this.UserDetails = null;
            this.IsUserDataValid = false;

            if (!(LicenseUtilityCommon.IsUserNameValid(this.UserName) && LicenseUtilityCommon.IsEmailValid(this.Email) && LicenseUtilityCommon.IsPasswordValid(this.Password)))
            {
                return;
            }

            // A null response, or one that is neither "Valid" nor flagged with an error, leaves
            // UserDetails null and IsUserDataValid false.
            try
            {
                response = await LicenseManager.Current.CheckUserDataV7Async(this.UserName, this.Email, this.Password);
                // The comparison with "Valid" is an exact, case-sensitive match.
                if (response != null && response.HasInfoText && response.InfoText == "Valid")
                {
                    // A valid answer whose user has no creation date counts as a new user, and
                    // IsUserDataValid stays false.
                    if (response.UserInfo != null && response.UserInfo.CreatedAtDateTime == null)
                    {
                        this.UserDetails = Resources.Text_NewUserNotRegisteredInTheCloud;
                    }
                    else
                    {
                        // This branch is reached with a creation date present, or with UserInfo
                        // null, in which case the null-conditional chain adds an empty date.
                        this.UserDetails = Resources.Text_ValidUser + Environment.NewLine + Resources.Text_RegisteredAt + ": " + response.UserInfo?.CreatedAtDateTime.Value.ToShortDateString();
                        this.IsUserDataValid = true;
                    }
                }
                else
                {
                    if (response != null && response.HasError == true)
                    {
                        // Error codes are matched exactly and case-sensitively; any other code
                        // falls through to the generic failure text.
                        if (response.Error == "UserNotFound")
                        {
                            this.UserDetails = Resources.Text_NewUserNotRegisteredInTheCloud;
                        }
                        else if (response.Error == "EmailNotvalid")
                        {
                            this.UserDetails = Resources.Text_UserRegistredInTheCloud + Environment.NewLine + Resources.Text_EmailNotValid;
                        }
                        else if (response.Error == "PasswordNotValid")
                        {
                            this.UserDetails = Resources.Text_UserRegistredInTheCloud + Environment.NewLine + Resources.Text_PasswordNotValid;
                        }
                        else
                        {
                            this.UserDetails = Resources.Text_CheckingTheUserDataFailed;
                        }
                    }
                }
            }
            catch (CloudAccessException exc)
            {
                Trace.WriteLine("LicenseUtilityPasswordViewModel.CheckUserData failed: " + exc.MessageEx, "Warning");
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"LicenseUtilityPasswordViewModel.CheckUserData failed: {exc}", "Error");
            }
        }

        public string LicenseKey
        {
            get
            {
                return this.licenseKey;
            }

            set
            {
                // Trimming happens before SetProperty compares, so input that differs only in what
                // TrimLicenseKey removes does not count as a change.
                base.SetProperty(ref this.licenseKey, LicenseUtilityCommon.TrimLicenseKey(value));
            }
        }

        public bool IsLicenseKeyValid
        {
            get
            {
                return this.isLicenseKeyValid;
            }

            set
            {
                base.SetProperty(ref this.isLicenseKeyValid, value);
            }
        }

        public string LicenseDetails
        {
            get
            {
                return this.licenseDetails;
            }

            set
            {
                base.SetProperty(ref this.licenseDetails, value);
            }
        }

        public string LicenseRemainingDaysDisplayText
        {
            get
            {
                return this.licenseRemainingDaysDisplayText;
            }

            set
            {
                base.SetProperty(ref this.licenseRemainingDaysDisplayText, value);
            }
        }

        public int? LicenseRemainingDays
        {
            get
            {
                return this.licenseRemainingDays;
            }

            set
            {
                base.SetProperty(ref this.licenseRemainingDays, value);
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }

            set
            {
                base.SetProperty(ref this.userName, value);
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }

            set
            {
                base.SetProperty(ref this.email, value);
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }

            set
            {
                base.SetProperty(ref this.password, value);
            }
        }

        public bool IsUserDataValid
        {
            get
            {
                return this.isUserDataValid;
            }

            set
            {
                base.SetProperty(ref this.isUserDataValid, value);
            }
        }

        public string UserDetails
        {
            get
            {
                return this.userDetails;
            }

            set
            {
                base.SetProperty(ref this.userDetails, value);
            }
        }

        public ICommand ChangeUserNameCommand
        {
            get
            {
                return this.changeUserNameCommand ?? (this.changeUserNameCommand = new CommandHandler(() => this.ExecuteChangeUserNameCommand(), () => this.CanExecuteChangeUserNameCommand()));
            }
        }

        /// <summary>
        /// True only when the user name alone differs from the saved settings; changing two fields
        /// at once disables all three commands.
        /// </summary>
        private bool CanExecuteChangeUserNameCommand()
        {
            return LicenseUtilityCommon.IsUserNameValid(this.UserName) && LicenseUtilityCommon.IsEmailValid(this.Email) && LicenseUtilityCommon.IsPasswordValid(this.Password)
                && this.UserName != Settings.Default.UserName && this.Email == Settings.Default.Email && this.Password == Settings.Default.Password;
        }

        /// <summary>
        /// Sends the license key, the current values and the password passed through GetSHA1.
        /// Success saves and confirms; "UserNameAlreadyExists" shows an error and restores the
        /// saved name; anything else shows a generic failure.
        /// </summary>
        private async void ExecuteChangeUserNameCommand()
        {
            try
            {
                UserResponse response = await LicenseManager.Current.UpdateUserNameAsync(this.LicenseKey, UserName, Email, Password.GetSHA1());
                if (response != null && response.HasError == false)
                {
                    this.SaveUserData();

                    MessageBoxEx.Show(this.ParentViewModel.View, Resources.Text_NicknameModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (response != null && response.Error == "Invalid" && response.InfoText == "UserNameAlreadyExists")
                {
                    MessageBoxEx.Show(this.ParentViewModel.View, Resources.Error_UserNameAlreadyExists, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);

                    // Restoring the name through the setter also re-runs the user check, and the
                    // command's CanExecute turns false again.
                    UserName = Settings.Default.UserName;
                }
                else
                {
                    MessageBoxEx.Show(this.ParentViewModel.View, Resources.Text_ModifyNicknameFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The user check runs after every outcome, so the shown details follow the
                // server's current state.
                await this.RefreshUserDetails();
            }
            catch(Exception exc)
            {
                MessageBoxEx.Show(this.ParentViewModel.View, Resources.Text_ModifyNicknameFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ChangeEmailCommand
        {
            get
            {
                return this.changeEmailCommand ?? (this.changeEmailCommand = new CommandHandler(() => this.ExecuteChangeEmailCommand(), () => this.CanExecuteChangeEmailCommand()));
            }
        }

        /// <summary>
        /// True only when the email alone differs from the saved settings.
        /// </summary>
        private bool CanExecuteChangeEmailCommand()
        {
            return LicenseUtilityCommon.IsUserNameValid(this.UserName) && LicenseUtilityCommon.IsEmailValid(this.Email) && LicenseUtilityCommon.IsPasswordValid(this.Password)
                && this.UserName == Settings.Default.UserName && this.Email != Settings.Default.Email && this.Password == Settings.Default.Password;
        }

        /// <summary>
        /// Follows the same flow as the user name change, with "EmailAlreadyExists" restoring the
        /// saved email instead.
        /// </summary>
        private async void ExecuteChangeEmailCommand()
        {
            try
            {
                UserResponse response = await LicenseManager.Current.UpdateEmailAsync(this.LicenseKey, UserName, Email, Password.GetSHA1());
                if (response != null && response.HasError == false)
                {
                    this.SaveUserData();

                    MessageBoxEx.Show(this.View, Resources.Text_EmailModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (response != null && response.Error == "Invalid" && response.InfoText == "EmailAlreadyExists")
                {
                    MessageBoxEx.Show(this.ParentViewModel.View, Resources.Error_UserWithEmailAlreadyExists, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);

                    Email = Settings.Default.Email;
                }
                else
                {
                    MessageBoxEx.Show(this.View, Resources.Text_ModifyingEmailFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                await this.RefreshUserDetails();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(this.View, Resources.Text_ModifyingEmailFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ChangePasswordCommand
        {
            get
            {
                return this.changePasswordCommand ?? (this.changePasswordCommand = new CommandHandler(() => this.ExecuteChangePasswordCommand(), () => this.CanExecuteChangePasswordCommand()));
            }
        }

        /// <summary>
        /// True only when the password alone differs from the saved setting.
        /// </summary>
        private bool CanExecuteChangePasswordCommand()
        {
            return LicenseUtilityCommon.IsUserNameValid(this.UserName) && LicenseUtilityCommon.IsEmailValid(this.Email) && LicenseUtilityCommon.IsPasswordValid(this.Password)
                && this.UserName == Settings.Default.UserName && this.Email == Settings.Default.Email && this.Password != Settings.Default.Password;
        }

        /// <summary>
        /// Unlike the other two changes, there is no "already exists" branch. Any server error
        /// shows the generic failure and keeps the new password in the field.
        /// </summary>
        private async void ExecuteChangePasswordCommand()
        {
            try
            {
                UserResponse response = await LicenseManager.Current.UpdatePasswordAsync(this.LicenseKey, UserName, Email, Password.GetSHA1());
                if (response != null && response.HasError == false)
                {
                    this.SaveUserData();

                    MessageBoxEx.Show(this.View, Resources.Text_PasswordModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBoxEx.Show(this.View, Resources.Text_ModifyingPasswordFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Re-checks the user with whatever password is now in the field, whether or not
                // the update succeeded.
                await this.RefreshUserDetails();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(this.View, Resources.Text_ModifyingPasswordFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
