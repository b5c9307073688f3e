/*
 * Backs the license registration page of a wizard: it checks a license key and the user's cloud
 * credentials, shows what it finds as text, and registers the license through
 * LicenseManager.Current. Changes to LicenseKey, UserName, Email or Password pass through the
 * OnPropertyChanged override, which runs CheckLicenseKey or CheckUserData before raising the
 * notification. Those checks set the validity flags and detail strings, and the command CanExecute
 * predicates read the same flags. Credentials go back and forth with application settings in
 * RefreshAsync and SaveChanges. Registration runs in a fixed order: check the key, add the user,
 * then add the license to the store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Wizard page for entering and registering a license key together with the user name, email
    /// and password used against the cloud service.
    /// </summary>
    public class LicenseUtilityRegisterViewModel : ViewModelBase, IWizardPage
    {
        private string licenseKey;
        private bool isLicenseKeyValid;
        private bool isLicenseSerialNumberValid;
        private int? licenseSerialNumber;
        /// <summary>
        /// Three states: true means an existing cloud user with matching data, false means the user
        /// exists but email or password is wrong, null means unchecked, a new user or an
        /// undetermined result.
        /// </summary>
        private bool? isUserDataValid;
        private int? licenseValidDays;
        /// <summary>
        /// Taken from LicenseManager.Current.DaysRemaining during a key check, not computed here.
        /// </summary>
        private int? licenseRemainingDays;
        private bool isCreateDateValid;
        private bool isRegisterLicenseSupported;
        private bool isActivateLicenseSupported;
        private string licenseDetails;
        private string userDetails;
        private string userName;
        private string email;
        private string password;
        private bool isPasswordVisible;
        /// <summary>
        /// Command fields start null and are created on first access by their property getters.
        /// </summary>
        private ICommand importLicenseCommand;
        private ICommand registerLicenseCommand;
        private ICommand activateLicenseCommand;

        #region Properties

        public MainViewModel MainViewModel { get; }

        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// The license key is not loaded here, only in RefreshAsync, so LicenseDetails starts with
        /// the prompt to enter a key.
        /// </summary>
        public LicenseUtilityRegisterViewModel(LicenseUtilityMainViewModel parentViewModel)
        {
            this.ParentViewModel = parentViewModel;
            this.MainViewModel = parentViewModel.MainViewModel;
            this.LicenseDetails = Properties.Resources.Text_EnterValidLicenseKey;
            this.UserName = Properties.Settings.Default.UserName;
            this.Email = Properties.Settings.Default.Email;
            this.Password = Properties.Settings.Default.Password;
        }

        /// <summary>
        /// Reloads credentials from settings and the current key from the license manager each time
        /// the page is refreshed. Assigning through the properties rather than the fields lets the
        /// change handling below revalidate the reloaded values.
        /// </summary>
        Task IWizardPage.RefreshAsync()
        {
            this.UserName = Properties.Settings.Default.UserName;
            this.Email = Properties.Settings.Default.Email;
            this.Password = Properties.Settings.Default.Password;
            this.LicenseKey = LicenseManager.Current.GetLicenseKey();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Persists the entered credentials and the key as CurrentLicenseKey; Save is needed or the
        /// values last only for this session.
        /// </summary>
        Task IWizardPage.SaveChanges()
        {
            Properties.Settings.Default.UserName = this.UserName;
            Properties.Settings.Default.Email = this.Email;
            Properties.Settings.Default.Password = this.Password;
            Properties.Settings.Default.CurrentLicenseKey = this.LicenseKey;
            Properties.Settings.Default.Save();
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
        /// Raised for every property; only the four input properties trigger validation. The base
        /// notification is raised only after the awaited check finishes, so bindings see the flags
        /// and details already updated for the new value.
        /// </summary>
        public override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.LicenseKey))
            {
                await this.CheckLicenseKey(this.LicenseKey);
            }
            if (propertyName == nameof(this.UserName))
            {
                LicenseUtilityCommon.IsUserNameValid(this.UserName);
                await this.CheckUserData();
            }
            if (propertyName == nameof(this.Email))
            {
                LicenseUtilityCommon.IsEmailValid(this.Email);
                await this.CheckUserData();
            }
            if (propertyName == nameof(this.Password))
            {
                LicenseUtilityCommon.IsPasswordValid(this.Password);
                await this.CheckUserData();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Sorts a key into one of four cases and sets the flags and LicenseDetails text for it. An
        /// invalid key clears all derived values and returns at once; a valid key is split three
        /// ways by its create date, its valid days and the registration date reported by the cloud.
        /// </summary>
        private async Task CheckLicenseKey(string licenseKey)
        {
            // Cleared at the start of every check; nothing later in this method sets it again.
            IsActivateLicenseSupported = false;

            if (!LicenseManager.Current.IsLicenseKeyValid(licenseKey))
            {
                LicenseSerialNumber = null;
                LicenseValidDays = null;
                LicenseRemainingDays = null;

                IsLicenseKeyValid = false;
                IsCreateDateValid = false;
                IsLicenseSerialNumberValid = false;

                // An empty key shows only the prompt; a non-empty invalid key also adds the hint
                // to check the key.
                if (string.IsNullOrEmpty(licenseKey))
                {
                    LicenseDetails = Properties.Resources.Text_EnterValidLicenseKey;
                }
                else
                {
                    LicenseDetails = $"{Properties.Resources.Text_EnterValidLicenseKey}{Environment.NewLine}{Properties.Resources.Text_EnsureCorrectLicenseKey}";
                }
                return;
            }

            this.LicenseSerialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);
            LicenseValidDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
            IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);
            IsCreateDateValid = LicenseManager.Current.IsCreateDateValid(licenseKey);
            IsLicenseSerialNumberValid = LicenseManager.Current.IsSerialNumberValid(licenseKey);
            LicenseRemainingDays = LicenseManager.Current.DaysRemaining;

            var createDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
            // Null here covers both a key that was never registered and a lookup that failed,
            // because CheckRegistrationDate returns null in both cases.
            DateTime? registerDate = await CheckRegistrationDate(licenseKey);

            // Registration counts as expired once the registration date plus the valid days is on
            // or before today. Example: registered on 1 March with 365 valid days, it expires on 1
            // March of the next year and stays expired from that day on.
            bool isRegistrationExpired = (this.LicenseValidDays != null && registerDate != null) ? registerDate.Value.AddDays(this.LicenseValidDays.Value) <= DateTime.Today : false;
            // Initial registration is offered only for an unregistered key with known create date
            // and valid days, and only within 90 days of creation. Example: created 1 January, it
            // is offered through 31 March; from 1 April the last branch is taken instead.
            this.IsRegisterLicenseSupported = !isRegistrationExpired && registerDate == null && createDate != null && this.LicenseValidDays != null && createDate.Value.AddDays(90) > DateTime.Today;
            // First case: the key can still be registered for the first time, so details show
            // create date, serial number, valid days and the registration hint.
            if (this.IsRegisterLicenseSupported)
            {
                var sbLicenseDetails = new StringBuilder();
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_LicenseCreatedAt}: {createDate.Value.ToShortDateString()}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_RemainingDays}: {this.LicenseValidDays}");
                sbLicenseDetails.AppendLine(Properties.Resources.Text_InitalRegistrationPossible ?? "");
                LicenseDetails = sbLicenseDetails.ToString().Trim();
            }
            else if (registerDate != null)
            {
                var sbLicenseDetails = new StringBuilder();
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_LicenseCreatedAt}: {createDate.Value.ToShortDateString()}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_RemainingDays}: {LicenseRemainingDays}");
                if (!isRegistrationExpired)
                {
                    sbLicenseDetails.AppendLine($"{Properties.Resources.Text_LicenseRegisteredAt}: {registerDate.Value.ToShortDateString()}");
                }
                else
                {
                    sbLicenseDetails.AppendLine($"{Properties.Resources.Text_LicenseRegisteredAt}: {registerDate.Value.ToShortDateString()} - {Properties.Resources.Text_LicenseHasExpired}");
                }
                LicenseDetails = sbLicenseDetails.ToString().Trim();

                // Overrides the earlier validity result with the remaining days; a null
                // LicenseRemainingDays compares as false, so the key is treated as not valid.
                this.IsLicenseKeyValid = (LicenseRemainingDays > 0);
            }
            else
            {
                var sbLicenseDetails = new StringBuilder();
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_SerialNumber}: {this.LicenseSerialNumber}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_LicenseCreatedAt}: {createDate.Value.ToShortDateString()}");
                sbLicenseDetails.AppendLine($"{Properties.Resources.Text_InitialRegistrationWasValidBefore}: {createDate.Value.AddDays(90.0d).ToShortDateString()}");
                sbLicenseDetails.AppendLine(Properties.Resources.Text_RegistrationDeadlineExpired ?? "");
                LicenseDetails = sbLicenseDetails.ToString().Trim();
                this.IsLicenseKeyValid = false;
                // Reads the LicenseKey property rather than the parameter, then tries the stored
                // credentials against the cloud before giving up on the key.
                if (!String.IsNullOrEmpty(this.LicenseKey))
                {
                    if (!String.IsNullOrEmpty(this.UserName) && !String.IsNullOrEmpty(this.Email) && !String.IsNullOrEmpty(this.Password))
                    {
                        CredentialsResponse response = await LicenseManager.Current.CheckCredentialsAsync(this.LicenseKey, this.UserName, this.Email, this.Password);
                        // Only a response with all four flags true moves on; a null response or
                        // any false or null flag leaves the user on this page.
                        if (response != null && response.IsLicenseKeyValid == true && response.IsUserValid == true && response.IsEmailValid == true && response.IsPasswordValid == true)
                        {
                            // Saves the credentials that passed so the next page and later
                            // sessions find them in settings.
                            Properties.Settings.Default.UserName = this.UserName;
                            Properties.Settings.Default.Email = this.Email;
                            Properties.Settings.Default.Password = this.Password;
                            Properties.Settings.Default.Save();

                            // The key is stored on the shared LicenseManager before the navigation
                            // message is sent, so it is already set when the activate view is
                            // requested.
                            LicenseManager.Current.InterimsLicenseKey = this.LicenseKey;
                            Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityActivateViewModel)));
                            CommandManager.InvalidateRequerySuggested();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the cloud when the key was installed. A "Success" info text or a "LicenseExpired"
        /// error returns the InstalledAt date, which can still be null; any other error shows a
        /// message box and returns null.
        /// </summary>
        private async Task<DateTime?> CheckRegistrationDate(string licenseKey)
        {
            try
            {
                var response = await LicenseManager.Current.GetRegistrationDateAsync(licenseKey, retry: false);
                if (response != null && response.HasInfoText && response.InfoText == "Success")
                {
                    return response.LicenseInfo?.InstalledAt?.ToDateTime();
                }
                else if (response != null && response.HasError)
                {
                    if (response.Error == "LicenseExpired")
                    {
                        return response.LicenseInfo?.InstalledAt?.ToDateTime();
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Properties.Resources.Error_CredentailsNotValid, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (CloudAccessException exCAE)
            {
                Trace.WriteLine($"LicenseUtilityRegisterViewModel.CheckRegistrationDate failed: {exCAE.MessageEx}", "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityRegisterViewModel.CheckRegistrationDate failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Checks the credentials locally and then against the cloud, and sets UserDetails and
        /// IsUserDataValid.
        /// </summary>
        private async Task CheckUserData()
        {
            try
            {
                // Resets both outputs first so a result for earlier input is not left showing when
                // the local checks fail or an exception is caught.
                this.UserDetails = null;
                this.IsUserDataValid = null;
                // Any locally invalid field ends the check with no cloud call and leaves
                // IsUserDataValid null.
                if (!LicenseUtilityCommon.IsUserNameValid(this.UserName) || !LicenseUtilityCommon.IsEmailValid(this.Email) || !LicenseUtilityCommon.IsPasswordValid(this.Password))
                {
                    return;
                }

                // A response that is null, or carries neither the "Valid" info text nor an error,
                // falls through and leaves both outputs null.
                var response = await LicenseManager.Current.CheckUserDataV7Async(this.UserName, this.Email, this.Password);
                if (response != null && response.HasInfoText && response.InfoText == "Valid")
                {
                    // A "Valid" response with no creation date is treated as a new user, the same
                    // as "UserNotFound".
                    if (response.UserInfo?.CreatedAtDateTime == null)
                    {
                        this.UserDetails = Properties.Resources.Text_NewUserNotRegisteredInTheCloud;
                        this.IsUserDataValid = null;
                        return;
                    }
                    this.UserDetails = Properties.Resources.Text_ValidUser + Environment.NewLine + Properties.Resources.Text_UserCreatedAt + ": " + response.UserInfo?.CreatedAtDateTime?.ToShortDateString();
                    this.IsUserDataValid = true;
                    return;
                }
                else if (response != null && response.HasError)
                {
                    if (response.Error == "UserNotFound")
                    {
                        this.UserDetails = Properties.Resources.Text_NewUserNotRegisteredInTheCloud;
                        this.IsUserDataValid = null;
                        return;
                    }
                    else if (response.Error == "EmailNotvalid")
                    {
                        this.UserDetails = Properties.Resources.Text_UserRegistredInTheCloud + Environment.NewLine + Properties.Resources.Text_EmailNotValid;
                        this.IsUserDataValid = false;
                        return;
                    }
                    else if (response.Error == "PasswordNotValid")
                    {
                        this.UserDetails = Properties.Resources.Text_UserRegistredInTheCloud + Environment.NewLine + Properties.Resources.Text_PasswordNotValid;
                        this.IsUserDataValid = false;
                        return;
                    }
                    else
                    {
                        this.UserDetails = Properties.Resources.Text_CheckingTheUserDataFailed;
                        this.IsUserDataValid = null;
                    }
                }
            }
            catch (CloudAccessException exCAE)
            {
                Trace.WriteLine($"LicenseUtilityRegisterViewModel.CheckUserData failed: {exCAE.MessageEx}", "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityRegisterViewModel.CheckUserData failed: {ex}", "Error");
            }
        }

        public string LicenseKey
        {
            get => this.licenseKey;
            set
            {
                // The incoming value is passed through TrimLicenseKey before it is stored, so
                // every check and the saved setting use the trimmed form.
                SetProperty(ref licenseKey, LicenseUtilityCommon.TrimLicenseKey(value));
            }
        }

        public bool IsLicenseKeyValid
        {
            get => this.isLicenseKeyValid;
            set
            {
                SetProperty(ref isLicenseKeyValid, value);
            }
        }

        public bool IsLicenseSerialNumberValid
        {
            get => this.isLicenseSerialNumberValid;
            set
            {
                SetProperty(ref isLicenseSerialNumberValid, value);
            }
        }

        public int? LicenseSerialNumber
        {
            get => this.licenseSerialNumber;
            set
            {
                SetProperty(ref licenseSerialNumber, value);
            }
        }

        public bool? IsUserDataValid
        {
            get => this.isUserDataValid;
            set
            {
                SetProperty(ref isUserDataValid, value);
            }
        }

        public int? LicenseValidDays
        {
            get => this.licenseValidDays;
            set
            {
                SetProperty(ref licenseValidDays, value);
            }
        }

        public int? LicenseRemainingDays
        {
            get => this.licenseRemainingDays;
            set
            {
                SetProperty(ref licenseRemainingDays, value);
            }
        }

        public bool IsCreateDateValid
        {
            get => this.isCreateDateValid;
            set
            {
                SetProperty(ref isCreateDateValid, value);
            }
        }

        public bool IsRegisterLicenseSupported
        {
            get => this.isRegisterLicenseSupported;
            set
            {
                SetProperty(ref isRegisterLicenseSupported, value);
            }
        }

        public bool IsActivateLicenseSupported
        {
            get => this.isActivateLicenseSupported;
            set
            {
                SetProperty(ref isActivateLicenseSupported, value);
            }
        }

        public string LicenseDetails
        {
            get => this.licenseDetails;
            set
            {
                SetProperty(ref licenseDetails, value);
            }
        }

        public string UserDetails
        {
            get => this.userDetails;
            set
            {
                SetProperty(ref userDetails, value);
            }
        }

        public string UserName
        {
            get => this.userName;
            set
            {
                SetProperty(ref userName, value);
            }
        }

        public string Email
        {
            get => this.email;
            set
            {
                SetProperty(ref email, value);
            }
        }

        public String Password
        {
            get => this.password;
            set
            {
                SetProperty(ref password, value);
            }
        }

        public bool IsPasswordVisible
        {
            get => this.isPasswordVisible;
            set
            {
                SetProperty(ref isPasswordVisible, value);
            }
        }

        #endregion

        #region Commands

        public ICommand ImportLicenseCommand
        {
            get
            {
                // Always executable; CanExecute returns true unconditionally.
                return this.importLicenseCommand ?? (this.importLicenseCommand = new CommandHandler(() => ExecuteImportLicenseCommand(), () => true));
            }
        }

        /// <summary>
        /// Imports either a bare license key or a full set of credentials from a source chosen
        /// against the parent view.
        /// </summary>
        private void ExecuteImportLicenseCommand()
        {
            try
            {
                // Assigning LicenseKey here already triggers a key check; when credentials come
                // with the import, the key is assigned again below and checked again.
                LicenseKey = LicenseUtilityCommon.ImportLicenseOrCredentials(this.ParentViewModel.View, out Dictionary<string, string> credentials);
                if (!credentials.IsNullOrEmpty())
                {
                    // The dictionary indexer throws when a key is missing. The exception is caught
                    // below and only logged, and any fields assigned before it keep their new
                    // values.
                    UserName = credentials["UserName"]?.Trim();
                    Email = credentials["Email"]?.Trim();
                    Password = credentials["Password"]?.Trim();
                    LicenseKey = credentials["LicenseKey"]?.Trim();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseUtilityRegisterViewModel.ExecuteImportLicenseCommand failed: {ex}", "Error");
            }
        }

        public ICommand RegisterLicenseCommand
        {
            get
            {
                // Registration requires online mode, a valid key still inside its
                // first-registration window, and all three credentials filled in. IsUserDataValid
                // may be null, for a new cloud user, but not false.
                return this.registerLicenseCommand ?? (this.registerLicenseCommand = new CommandHandler(() => ExecuteRegisterLicenseCommand(), () => {
                    return !this.MainViewModel.IsOfflineModeActive && this.IsLicenseKeyValid && this.IsRegisterLicenseSupported && this.IsUserDataValid != false && !String.IsNullOrEmpty(this.UserName) && !String.IsNullOrEmpty(this.Email) && !String.IsNullOrEmpty(this.Password);
                }));
            }
        }

        /// <summary>
        /// Registers in three cloud steps: check whether the key is already registered, add the
        /// user, then add the license to the store. Each later step runs only if the one before it
        /// succeeded. The password is sent as a SHA-1 hash in each step.
        /// </summary>
        private async void ExecuteRegisterLicenseCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(this.View, 0, 4, 1, Properties.Resources.Progress_RegisterUser);

                try
                {
                    var response = await LicenseManager.Current.CheckLicenseKeyAsync(this.LicenseKey, this.UserName, this.Email, this.Password.GetSHA1());
                    // An already registered key with days remaining ends the command early with an
                    // information message, so no user or license is added.
                    if (response != null && !response.HasError && response.LicenseInfo?.RemainingDays > 0)
                    {
                        ProgressInfoManager.Current.Close(forceClose: false);
                        MessageBoxEx.Show(this.View, $"{Properties.Resources.Message_LicenseAlreadyRegistered}: {response.LicenseInfo.InstalledAt}", Properties.Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                catch (CloudAccessException exCAE)
                {
                    // An invalid key marks the page invalid and passes the exception to the outer
                    // handler, which shows it. Other cloud access errors in this check are ignored
                    // and registration continues.
                    if (exCAE.IsInvalid == true)
                    {
                        this.IsLicenseKeyValid = false;
                        throw exCAE;
                    }
                }

                ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_RegisterLicense);
                Thread.Sleep(500);
                var result = await LicenseManager.Current.AddUserAsync(this.UserName, this.Email, this.Password.GetSHA1());

                Thread.Sleep(500);
                // AddUserAsync returning false skips adding the license and reports failure.
                if (result)
                {
                    ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_RegisterLicense);
                    result = await LicenseManager.Current.AddLicenseToLicenseStoreAsync(this.LicenseKey, this.UserName, this.Email, this.Password.GetSHA1());
                    Thread.Sleep(500);
                    ProgressInfoManager.Current.Close(forceClose: false);
                    if (result)
                    {
                        this.IsLicenseKeyValid = true;
                        MessageBoxEx.Show(this.View, Properties.Resources.Text_RegisterLicenseSuccess, Properties.Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        this.IsLicenseKeyValid = false;
                        MessageBoxEx.Show(this.View, Properties.Resources.Error_RegisterLicenseFailed, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    this.IsLicenseKeyValid = false;
                    MessageBoxEx.Show(this.View, Properties.Resources.Error_RegisterLicenseFailed, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Raising the LicenseKey change runs CheckLicenseKey again, so the details show
                // the new registration state. This does not happen on the early return or when an
                // exception is caught.
                OnPropertyChanged(nameof(this.LicenseKey));
            }
            catch (CloudAccessException exCAE)
            {
                this.IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close(forceClose: false);
                if (!String.IsNullOrEmpty(exCAE.InfoText))
                {
                    MessageBoxEx.Show(this.View, exCAE.InfoText, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBoxEx.Show(this.View, exCAE.MessageEx, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                this.IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close(forceClose: false);
                MessageBoxEx.Show(this.View, $"{Properties.Resources.Error_RegisterLicenseFailed}\n\n{ex.Message}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Closes the progress window on every exit path, including the early return after
                // the already-registered message.
                ProgressInfoManager.Current.Close(forceClose: false);
            }
        }

        public ICommand ActivateLicenseCommand
        {
            get
            {
                // Activation requires online mode, no valid license already held by the license
                // manager, a valid key with activation enabled, and user data confirmed true, not
                // merely null. All three credentials must also be filled in.
                return this.activateLicenseCommand ?? (this.activateLicenseCommand = new CommandHandler(() => ExecuteActivateLicenseCommand(), () => {
                    return !this.MainViewModel.IsOfflineModeActive && !LicenseManager.Current.HasValidLicense && this.IsLicenseKeyValid && this.IsActivateLicenseSupported && (IsUserDataValid == true) && !String.IsNullOrEmpty(this.UserName) && !String.IsNullOrEmpty(this.Email) && !String.IsNullOrEmpty(this.Password);
                }));
            }
        }

        /// <summary>
        /// Hands the key to the license manager first and then asks for the activate view; nothing
        /// is checked or saved here.
        /// </summary>
        private void ExecuteActivateLicenseCommand()
        {
            LicenseManager.Current.InterimsLicenseKey = LicenseKey;
            Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityActivateViewModel)));
        }
        #endregion
    }
}
