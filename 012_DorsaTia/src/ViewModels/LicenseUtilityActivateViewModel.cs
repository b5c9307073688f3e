/*
 * Backs a wizard page that activates a license. It loads the user name, email, password and
 * license key from application settings and the license manager. The overridden OnPropertyChanged
 * starts an asynchronous refresh whenever one of those four properties changes. The license
 * refresh checks the key locally through LicenseManager.Current, asks the cloud for the
 * registration date, and works out remaining days and whether activation is possible. The user
 * refresh validates the credentials and queries the cloud. The import and load commands read a key
 * and credentials and pass them through ImportCredentialsAsync, which fills the same shared
 * properties. ActivateLicenseCommand is enabled only after those refreshes have set both
 * IsActivateSupported and IsUserDataValid.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Wizard page view model whose bound properties double as triggers: setting a credential or
    /// the key through its setter starts a refresh, so writes from code behave like user edits.
    /// </summary>
    public class LicenseUtilityActivateViewModel : ViewModelBase, IWizardPage
    {
        #region Fields

        /// <summary>
        /// Backing fields for the three credentials; they are filled from Settings.Default on
        /// refresh and written back by SaveChanges.
        /// </summary>
        private string userName;
        private string email;
        private string password;
        /// <summary>
        /// Holds the key after LicenseUtilityCommon.TrimLicenseKey has been applied by the setter,
        /// never the raw input.
        /// </summary>
        private string licenseKey;

        /// <summary>
        /// Flags and numbers derived from the key and from cloud responses; RefreshLicenseDetails,
        /// ImportCredentialsAsync and CheckLicenseAsync all write them, so the last writer wins.
        /// </summary>
        private bool isLicenseKeyValid;
        private bool isActivateSupported;
        private bool isUserDataValid;
        private bool isLicenseSerialNumberValid;
        private int? licenseSerialNumber;
        private int? licenseValidDays;
        private DateTime? licenseRegisteredAt;
        private int? licenseRemainingDays;
        private bool isCreateDateValid;

        /// <summary>
        /// Multi-line texts shown to the user, built from resource strings by the refresh and
        /// import methods.
        /// </summary>
        private string licenseDetails;
        private string userDetails;

        /// <summary>
        /// Command instances are created lazily on first access by their properties and then
        /// reused.
        /// </summary>
        private ICommand importLicenseCommand;
        private ICommand loadCredentialsCommand;
        private ICommand activateLicenseCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// The parent must be non-null, because MainViewModel is read from it right away;
        /// ImportLicenseCommand later reads offline mode from that MainViewModel.
        /// </summary>
        public LicenseUtilityActivateViewModel(LicenseUtilityMainViewModel parentViewModel)
        {
            this.ParentViewModel = parentViewModel;
            this.MainViewModel = parentViewModel.MainViewModel;
        }
        #endregion

        #region Properties

        public MainViewModel MainViewModel { get; private set; }

        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        #endregion

        #region IWizardPage Members

        /// <summary>
        /// Each assignment goes through a property setter and so starts the matching refresh in
        /// OnPropertyChanged. The returned task is already complete, so callers do not wait for
        /// those refreshes or their cloud calls.
        /// </summary>
        Task IWizardPage.RefreshAsync()
        {
            this.UserName = Settings.Default.UserName;
            this.Email = Settings.Default.Email;
            this.Password = Settings.Default.Password;
            this.LicenseKey = LicenseManager.Current.GetLicenseKey();
            // A null or empty stored key falls back to the interim key, so the page still shows a
            // key to check before any activation.
            if (string.IsNullOrEmpty(this.LicenseKey))
            {
                this.LicenseKey = LicenseManager.Current.InterimsLicenseKey;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forwards to the private SaveChanges, which persists only the credentials and not the
        /// license key.
        /// </summary>
        Task IWizardPage.SaveChanges()
        {
            this.SaveChanges();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null, so this page names no previous view.
        /// </summary>
        Type IWizardPage.GetPreviousView()
        {
            return null;
        }

        /// <summary>
        /// Writes the three credential settings and calls Save so they are kept for the next
        /// RefreshAsync; the license key stays with the license manager.
        /// </summary>
        private void SaveChanges()
        {
            Settings.Default.UserName = this.UserName;
            Settings.Default.Email = this.Email;
            Settings.Default.Password = this.Password;
            Settings.Default.Save();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The base notification is raised only after the awaited refresh finishes, so for these
        /// four properties bindings are told of the change once the cloud calls are done. Property
        /// names are matched as literal strings and must equal the property names exactly.
        /// </summary>
        public override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == "LicenseKey")
            {
                await this.RefreshLicenseDetails(this.LicenseKey);
            }
            if (propertyName == "UserName")
            {
                LicenseUtilityCommon.IsUserNameValid(this.UserName);
                await this.RefreshUserDetails();
            }
            if (propertyName == "Email")
            {
                LicenseUtilityCommon.IsEmailValid(this.Email);
                await this.RefreshUserDetails();
            }
            if (propertyName == "Password")
            {
                LicenseUtilityCommon.IsPasswordValid(this.Password);
                await this.RefreshUserDetails();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Shows the key's state in LicenseDetails and sets the flags that enable activation. An
        /// invalid key resets all numbers and flags and returns early. A valid key is read locally,
        /// then the cloud registration date decides which of three texts is built.
        /// </summary>
        private async Task RefreshLicenseDetails(string licenseKey)
        {
            try
            {
                if (LicenseManager.Current.IsLicenseKeyValid(licenseKey) == false)
                {
                    this.LicenseSerialNumber = null;
                    this.LicenseValidDays = null;
                    this.LicenseRemainingDays = null;
                    this.IsLicenseKeyValid = false;
                    this.IsCreateDateValid = false;
                    this.IsLicenseSerialNumberValid = false;

                    // An empty key gets only the prompt text; a non-empty but invalid key also
                    // gets the hint to check what was typed.
                    if (string.IsNullOrEmpty(licenseKey))
                    {
                        this.LicenseDetails = Resources.Text_EnterValidLicenseKey;
                    }
                    else
                    {
                        this.LicenseDetails = Resources.Text_EnterValidLicenseKey + Environment.NewLine + Resources.Text_EnsureCorrectLicenseKey;
                    }
                    return;
                }

                // These values come from the key itself through the license manager.
                // LicenseRemainingDays starts from LicenseManager.Current.DaysRemaining and is
                // replaced below only when a registration date is known and not yet past.
                this.LicenseSerialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);
                this.LicenseValidDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
                this.IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);
                this.IsCreateDateValid = LicenseManager.Current.IsCreateDateValid(licenseKey);
                this.IsLicenseSerialNumberValid = LicenseManager.Current.IsSerialNumberValid(licenseKey);
                this.LicenseRemainingDays = LicenseManager.Current.DaysRemaining;

                var createDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
                // Returns null when the cloud reports no installation date, when it fails, or when
                // it throws, so a network problem is handled the same way as an unregistered key.
                var registrationDate = await this.CheckRegistrationDate(licenseKey);

                if (registrationDate.HasValue && registrationDate.Value.AddDays(this.LicenseValidDays.Value) > DateTime.Today)
                {
                    // The end date is registration plus valid days. For example, a registration 10
                    // days before today with 365 valid days gives 355 remaining days. The cast
                    // drops any fraction of a day left by a time part in the date.
                    this.LicenseRemainingDays = (int)(registrationDate.Value.AddDays(this.LicenseValidDays.Value) - DateTime.Today).TotalDays;
                }

                // Activation or restore is offered only when there are remaining days and the end
                // date lies after today. Both conditions are checked again here because
                // LicenseRemainingDays may still hold the license manager's value.
                this.IsActivateSupported = (this.LicenseRemainingDays.HasValue && this.LicenseRemainingDays.Value > 0 && registrationDate.HasValue && registrationDate.Value.AddDays(this.LicenseValidDays.Value) > DateTime.Today);
                if (this.IsActivateSupported)
                {
                    var details = new StringBuilder();

                    details.AppendLine(Resources.Text_LicenseCreatedAt + ": " + createDate.Value.ToShortDateString());
                    details.AppendLine($"{Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                    details.AppendLine(Resources.Text_LicenseRegisteredAt + ": " + registrationDate.Value.ToShortDateString());
                    details.AppendLine($"{Resources.Text_RemainingDays}: {this.LicenseRemainingDays}");
                    details.AppendLine(Resources.Text_ActivationOrRestorePossible);

                    this.LicenseDetails = details.ToString().Trim();
                }
                else if (registrationDate.HasValue)
                {
                    var details = new StringBuilder();
                    details.AppendLine($"{Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                    details.AppendLine(Resources.Text_LicenseCreatedAt + ": " + createDate.Value.ToShortDateString());
                    details.AppendLine($"{Resources.Text_RemainingDays}: {this.LicenseRemainingDays}");

                    if (this.LicenseRemainingDays.HasValue && this.LicenseRemainingDays.Value > 0)
                    {
                        details.AppendLine(Resources.Text_LicenseRegisteredAt + ": " + registrationDate.Value.ToShortDateString());
                    }
                    else
                    {
                        details.AppendLine(Resources.Text_LicenseRegisteredAt + ": " + registrationDate.Value.ToShortDateString() + " - " + Resources.Text_LicenseHasExpired);
                    }

                    this.LicenseDetails = details.ToString().Trim();
                    this.IsLicenseKeyValid = this.LicenseRemainingDays.GetValueOrDefault() > 0;
                }
                else
                {
                    var details = new StringBuilder();
                    details.AppendLine($"{Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                    details.AppendLine(Resources.Text_LicenseCreatedAt + ": " + createDate.Value.ToShortDateString());
                    details.AppendLine(Resources.Text_InitialRegistrationWasValidBefore + ": " + createDate.Value.AddDays(90).ToShortDateString());
                    details.AppendLine(Resources.Text_RegistrationDeadlineExpired);
                    this.LicenseDetails = details.ToString().Trim();
                    this.IsLicenseKeyValid = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the previous details and flags can stay on screen.
                Trace.WriteLine($"LicenseUtilityActivateViewModel.OnLicenseKeyChanged failed: {ex}", "Error");
            }
            finally
            {
                // Asks WPF to query CanExecute again on all commands, so ActivateLicenseCommand
                // reflects the new flags even when an exception occurred.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Asks the cloud for the key's installation date without the second option set. A
        /// "Success" answer yields the parsed InstalledAt, or null if it is empty. A
        /// "LicenseExpired" error still yields the date, so the caller can show the expired state.
        /// Any other error shows a message box, and exceptions are only traced; all of these end in
        /// null.
        /// </summary>
        private async Task<DateTime?> CheckRegistrationDate(string licenseKey)
        {
            try
            {
                var response = await LicenseManager.Current.GetRegistrationDateAsync(licenseKey, false);
                if (response != null && response.HasInfoText && response.InfoText == "Success")
                {
                    if (string.IsNullOrEmpty(response.LicenseInfo?.InstalledAt))
                    {
                        return null;
                    }
                    else
                    {
                        return response.LicenseInfo?.InstalledAt.ToDateTime();
                    }
                }

                if (response != null && response.HasError)
                {
                    if (response.Error == "LicenseExpired")
                    {
                        return response.LicenseInfo?.InstalledAt?.ToDateTime();
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_CredentailsNotValid, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            catch (CloudAccessException cex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckRegistrationDate failed: {cex.MessageEx}", "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckRegistrationDate failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Clears UserDetails and IsUserDataValid first, so a failed check never leaves an earlier
        /// positive result behind. Any locally invalid field stops the method before a cloud call
        /// is made.
        /// </summary>
        private async Task RefreshUserDetails()
        {
            try
            {
                this.UserDetails = null;
                this.IsUserDataValid = false;

                if (LicenseUtilityCommon.IsUserNameValid(this.UserName) == false ||
                    LicenseUtilityCommon.IsEmailValid(this.Email) == false ||
                    LicenseUtilityCommon.IsPasswordValid(this.Password) == false)
                {
                    return;
                }

                var response = await LicenseManager.Current.CheckUserDataV7Async(this.UserName, this.Email, this.Password);
                // A "Valid" answer whose user has no creation date is reported as a new user, and
                // the method returns before IsUserDataValid is set, so activation stays disabled.
                if (response != null && response.HasInfoText && response.InfoText == "Valid")
                {
                    if (response.UserInfo != null && response.UserInfo.CreatedAtDateTime == null)
                    {
                        this.UserDetails = Resources.Text_NewUserNotRegisteredInTheCloud;
                        return;
                    }
                    else
                    {
                        if (response.UserInfo?.CreatedAtDateTime != null)
                        {
                            this.UserDetails = Resources.Text_ValidUser + Environment.NewLine + Resources.Text_CreateDate + ": " + response.UserInfo?.CreatedAtDateTime.Value.ToShortDateString();
                        }
                    }

                    // Reached for a known user with a creation date, and also when UserInfo is
                    // null; in that second case UserDetails stays null.
                    this.IsUserDataValid = true;
                    return;
                }

                // Each known error code maps to its own text, and unknown codes get a generic
                // failure text. In every error case IsUserDataValid stays false.
                if (response != null && response.HasError)
                {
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
            catch (CloudAccessException cex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckUserData failed: {cex.MessageEx}", "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckUserData failed: {ex}", "Error");
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string UserName
        {
            get { return this.userName; }
            set { this.SetProperty(ref this.userName, value); }
        }

        public string Email
        {
            get { return this.email; }
            set { this.SetProperty(ref this.email, value); }
        }

        public string Password
        {
            get { return this.password; }
            set { this.SetProperty(ref this.password, value); }
        }

        public string LicenseKey
        {
            get { return this.licenseKey; }
            // Trimming before SetProperty means RefreshLicenseDetails and the license manager see
            // the normalized key, not the raw pasted text.
            set { this.SetProperty(ref this.licenseKey, LicenseUtilityCommon.TrimLicenseKey(value)); }
        }

        public bool IsLicenseKeyValid
        {
            get { return this.isLicenseKeyValid; }
            set { this.SetProperty(ref this.isLicenseKeyValid, value); }
        }

        public bool IsActivateSupported
        {
            get { return this.isActivateSupported; }
            set { this.SetProperty(ref this.isActivateSupported, value); }
        }

        public bool IsUserDataValid
        {
            get { return this.isUserDataValid; }
            set { this.SetProperty(ref this.isUserDataValid, value); }
        }

        public bool IsLicenseSerialNumberValid
        {
            get { return this.isLicenseSerialNumberValid; }
            set { this.SetProperty(ref this.isLicenseSerialNumberValid, value); }
        }

        public int? LicenseSerialNumber
        {
            get { return this.licenseSerialNumber; }
            set { this.SetProperty(ref this.licenseSerialNumber, value); }
        }

        public int? LicenseValidDays
        {
            get { return this.licenseValidDays; }
            set { this.SetProperty(ref this.licenseValidDays, value); }
        }

        public DateTime? LicenseRegisteredAt
        {
            get { return this.licenseRegisteredAt; }
            set { this.SetProperty(ref this.licenseRegisteredAt, value); }
        }

        public int? LicenseRemainingDays
        {
            get { return this.licenseRemainingDays; }
            set { this.SetProperty(ref this.licenseRemainingDays, value); }
        }

        public bool IsCreateDateValid
        {
            get { return this.isCreateDateValid; }
            set { this.SetProperty(ref this.isCreateDateValid, value); }
        }

        public string LicenseDetails
        {
            get { return this.licenseDetails; }
            set { this.SetProperty(ref this.licenseDetails, value); }
        }

        public string UserDetails
        {
            get { return this.userDetails; }
            set { this.SetProperty(ref this.userDetails, value); }
        }

        /// <summary>
        /// Fills the page from imported values. It first checks the user with the cloud, then reads
        /// the key locally, and then asks the cloud whether this key and these credentials allow
        /// activation. The key and credentials are written back to the properties only when the key
        /// is valid and its create date, valid days and serial number are all present. Those
        /// assignments go through the setters and so start the same refreshes as a manual edit.
        /// </summary>
        private async Task ImportCredentialsAsync(string licenseKey, string username, string email, string password)
        {
            try
            {
                // Preinitialize all relevant variables
                this.IsActivateSupported = false;
                this.LicenseDetails = null;
                // Can put an error text into LicenseDetails when the cloud is unreachable or
                // reports an error.
                await this.CheckUserDataAsync(username, email, password);

                // Check the license data
                this.LicenseSerialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);
                this.LicenseValidDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
                this.IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);
                this.IsCreateDateValid = LicenseManager.Current.IsCreateDateValid(licenseKey);
                this.IsLicenseSerialNumberValid = LicenseManager.Current.IsSerialNumberValid(licenseKey);
                var createDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
                var licenseValidDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
                var serialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);

                // An invalid key clears the details and keeps none of the imported values.
                if (this.IsLicenseKeyValid)
                {
                    if (createDate.HasValue && licenseValidDays.HasValue && licenseValidDays.Value > 0 && serialNumber.HasValue)
                    {
                        // Create new details
                        var details = new StringBuilder();
                        details.AppendLine(Resources.Text_LicenseCreatedAt + ": " + createDate.Value.ToShortDateString());
                        details.AppendLine($"{Resources.Text_SerialNumber}: {serialNumber}");

                        if (this.LicenseRegisteredAt.HasValue)
                        {
                            details.AppendLine(Resources.Text_LicenseRegisteredAt + ": " + this.LicenseRegisteredAt.Value.ToShortDateString());
                        }

                        if (this.LicenseRemainingDays.HasValue && this.LicenseRemainingDays.Value > 0)
                        {
                            details.AppendLine($"{Resources.Text_RemainingDays}: {this.LicenseRemainingDays}");
                        }

                        // A CloudAccessException rethrown by CheckLicenseAsync disables activation
                        // here. Only the "PasswordNotValid" message changes the user text. Other
                        // exceptions reach the outer catch and are traced.
                        try
                        {
                            this.IsActivateSupported = await this.CheckLicenseAsync(licenseKey, username, email, password);
                        }
                        catch (CloudAccessException cex)
                        {
                            this.IsActivateSupported = false;

                            if (cex.MessageEx == "PasswordNotValid")
                            {
                                this.UserDetails = Resources.Text_UserRegistredInTheCloud + Environment.NewLine + Resources.Text_PasswordNotValid;
                            }
                        }

                        // The last line tells the user whether restore or activation is possible,
                        // based on the cloud license check.
                        if (this.IsActivateSupported)
                        {
                            details.AppendLine(Resources.Text_RestoreOrActivatePossible);
                        }
                        else
                        {
                            details.AppendLine(Resources.Text_ActivationOrRestoreNotPossible);
                        }

                        // Assgin the new properties
                        this.LicenseKey = licenseKey;
                        this.LicenseDetails = details.ToString().Trim();
                        this.UserName = username;
                        this.Email = email;
                        this.Password = password;
                    }
                }
                else
                {
                    // Clear all details
                    this.LicenseDetails = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.ImportCredentials failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Checks the credentials with the cloud and writes problems into LicenseDetails, not
        /// UserDetails. A null response means the cloud is unavailable. A "PasswordNotValid" error
        /// still counts as success here, so the later license check can report it on the user side.
        /// </summary>
        private async Task<bool> CheckUserDataAsync(string username, string email, string password)
        {
            this.UserDetails = null;

            var response = await LicenseManager.Current.CheckUserDataV7Async(username, email, password);
            if (response == null)
            {
                this.LicenseDetails = Resources.Error_CloudServicesNotAvailable;
                return false;
            }
            else if (response.HasError && response.Error != "PasswordNotValid")
            {
                this.LicenseDetails = $"{Resources.Text_Error}: {response.Error}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the cloud about the key together with the credentials; the password is sent as the
        /// result of the GetSHA1 extension, not as typed. Remaining days are reset to 0 first, so
        /// any path that does not reach a "Success" answer leaves 0.
        /// </summary>
        private async Task<bool> CheckLicenseAsync(string licenseKey, string username, string email, string password)
        {
            try
            {
                this.LicenseRemainingDays = 0;

                var response = await LicenseManager.Current.CheckLicenseKeyAsync(licenseKey, username, email, password.GetSHA1());
                if (response != null && response.HasInfoText && response.InfoText == "Success")
                {
                    this.LicenseRemainingDays = response.LicenseInfo.RemainingDays;

                    // Success without InstalledAt means the key is not yet installed, so false is
                    // returned and LicenseRegisteredAt is cleared.
                    if (string.IsNullOrEmpty(response.LicenseInfo.InstalledAt))
                    {
                        this.LicenseRegisteredAt = null;
                        return false;
                    }
                    else
                    {
                        // DateTime.Parse uses the current culture, and a string it cannot read
                        // throws and ends in the general catch below, which returns false.
                        this.LicenseRegisteredAt = DateTime.Parse(response.LicenseInfo.InstalledAt);
                        return true;
                    }
                }
            }
            catch (CloudAccessException cex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckLicense failed: {cex.MessageEx}", "Warning");

                // Rethrown after tracing so ImportCredentialsAsync can read MessageEx and show the
                // password error.
                throw cex;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.CheckLicense failed: {ex}", "Error");
                // Any other failure is shown to the user in a message box and reported as false.
                MessageBoxEx.Show(this.View, $"{Resources.Error_AnErrorOccured}: {ex.Message}", Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return false;
        }

        #endregion

        #region Console Commands

        public ICommand ImportLicenseCommand
        {
            get
            {
                // Enabled only while offline mode is off, because importing leads to cloud checks.
                return this.importLicenseCommand ?? (this.importLicenseCommand = new CommandHandler(async () => await this.ExecuteImportLicenseCommand(), () => this.MainViewModel.IsOfflineModeActive == false));
            }
        }

        /// <summary>
        /// The string returned from LicenseUtilityCommon.ImportLicenseOrCredentials is always
        /// assigned as the key, which starts a license refresh. When credentials were also
        /// returned, their four values are trimmed (a null value stays null) and passed on to
        /// ImportCredentialsAsync.
        /// </summary>
        private async Task ExecuteImportLicenseCommand()
        {
            try
            {
                var json = LicenseUtilityCommon.ImportLicenseOrCredentials(this.ParentViewModel.View, out var credentials);
                this.LicenseKey = json;

                if (credentials.IsNullOrEmpty() == false)
                {
                    var licenseKey = credentials["LicenseKey"]?.Trim();
                    var username = credentials["UserName"]?.Trim();
                    var email = credentials["Email"]?.Trim();
                    var password = credentials["Password"]?.Trim();

                    await this.ImportCredentialsAsync(licenseKey, username, email, password);
                    // Asks WPF again, after the awaited import, since its property changes may
                    // enable or disable activation.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.ExecuteImportLicenseCommand failed: {ex}", "Error");
            }
        }

        public ICommand LoadCredentialsCommand
        {
            get
            {
                // Always executable; the file dialog and the JSON content decide whether anything
                // is loaded.
                return this.loadCredentialsCommand ?? (this.loadCredentialsCommand = new CommandHandler(async () => await this.ExecuteLoadCredentialsCommand(), () => true));
            }
        }

        /// <summary>
        /// Lets the user pick a JSON file holding a flat object of string values. The file must
        /// contain all four keys, LicenseKey, UserName, Email and Password. A file missing any key,
        /// or an empty file, changes nothing beyond clearing the key. Malformed JSON throws and is
        /// only traced.
        /// </summary>
        private async Task ExecuteLoadCredentialsCommand()
        {
            try
            {
                var dlg = new CommonOpenFileDialog()
                {
                    Title = Resources.Title_SelectALicenseFile,
                    DefaultExtension = ".json",
                    IsFolderPicker = false,
                    Multiselect = false,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                    EnsureReadOnly = true
                };

                if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                {
                    // The key is cleared as soon as a file is chosen, so a file that cannot be
                    // used does not leave the previous key checked.
                    this.LicenseKey = null;
                    if (File.Exists(dlg.FileName))
                    {
                        var json = File.ReadAllText(dlg.FileName);
                        if (string.IsNullOrEmpty(json) == false)
                        {
                            var dim = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                            if (dim != null && dim.ContainsKey("LicenseKey") && dim.ContainsKey("UserName") && dim.ContainsKey("Email") && dim.ContainsKey("Password"))
                            {
                                var licenseKey = dim["LicenseKey"]?.Trim();
                                var username = dim["UserName"]?.Trim();
                                var email = dim["Email"]?.Trim();
                                var password = dim["Password"]?.Trim();

                                await this.ImportCredentialsAsync(licenseKey, username, email, password);
                                CommandManager.InvalidateRequerySuggested();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityActivateViewModel.ExecuteLoadCredentialsCommand failed: {ex}", "Error");
            }
        }

        public ICommand ActivateLicenseCommand
        {
            get
            {
                // CanExecute requires both flags, which are set only by the license and user
                // refreshes or the import. Each of those ends by calling
                // InvalidateRequerySuggested so the button state follows.
                return this.activateLicenseCommand ?? (this.activateLicenseCommand = new CommandHandler(async () => await this.ExecuteActivateLicenseCommand(), () => this.IsActivateSupported && this.IsUserDataValid));
            }
        }

        /// <summary>
        /// IsLicenseKeyValid is false while the activation runs and stays false when it fails; only
        /// a true result from the license manager sets it back.
        /// </summary>
        private async Task ExecuteActivateLicenseCommand()
        {
            // Initialize
            this.IsLicenseKeyValid = false;
            if (await LicenseManager.Current.ActivateLicense(this.ParentViewModel.View, this.LicenseKey, this.UserName, this.Email, this.Password))
            {
                this.IsLicenseKeyValid = true;
            }
            else
            {
                Trace.WriteLine("LicenseUtilityActivateViewModel.ExecuteActivateLicenseCommand: Activation failed!", "Error");
            }
        }

        #endregion
    }
}
