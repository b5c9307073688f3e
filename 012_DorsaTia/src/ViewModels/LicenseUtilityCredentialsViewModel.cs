/*
 * Drives a license utility wizard page that shows the state of the license key and of the cloud
 * user credentials. It can import a license or credentials file, download credentials into a JSON
 * file, open the password or email pages, and remove stored license data. On refresh it reads user
 * name, email and password from application settings and the key from LicenseManager. It then
 * checks the key and the user data against the cloud in that order, filling display texts and
 * validity flags. The commands' can-execute predicates read those flags, offline mode and
 * settings, so the flags decide which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Views;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Wizard page owned by a LicenseUtilityMainViewModel; it takes its MainViewModel from that
    /// parent and keeps both references for its whole life.
    /// </summary>
    public class LicenseUtilityCredentialsViewModel : ViewModelBase, IWizardPage
    {
        #region Private Fields

        /// <summary>
        /// Holds the key only after the LicenseKey setter has run it through
        /// LicenseUtilityCommon.TrimLicenseKey.
        /// </summary>
        private string licenseKey;
        /// <summary>
        /// Set true only when the cloud reports a valid, non-expired license; every license check
        /// resets it to false first.
        /// </summary>
        private bool isLicenseKeyValid;
        private bool isLicenseSerialNumberValid;
        private bool isCreateDateValid;
        /// <summary>
        /// Null until a license check succeeds; the download command needs a value greater than 1.
        /// </summary>
        private int? licenseRemainingDays;
        private string licenseDetails;
        private string licenseRemainingDaysDisplayText;
        private string userName;
        private string email;
        private string password;
        private string userDetails;
        private bool isUserDataValid;

        private ICommand importLicenseCommand;
        private ICommand downloadCredentialsCommand;
        private ICommand changeCredentialsCommand;
        private ICommand emailCredentialsCommand;
        private ICommand removeLicenseDataCommand;

        #endregion Private Fields

        #region Public Properties

        public MainViewModel MainViewModel { get; }
        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        public string LicenseKey
        {
            get => licenseKey;
            // The value is normalized before it is stored, so reading LicenseKey back can differ
            // from what was assigned.
            set => SetProperty(ref licenseKey, LicenseUtilityCommon.TrimLicenseKey(value));
        }

        public bool IsLicenseKeyValid
        {
            get => isLicenseKeyValid;
            set => SetProperty(ref isLicenseKeyValid, value);
        }

        public bool IsLicenseSerialNumberValid
        {
            get => isLicenseSerialNumberValid;
            set => SetProperty(ref isLicenseSerialNumberValid, value);
        }

        public bool IsCreateDateValid
        {
            get => isCreateDateValid;
            set => SetProperty(ref isCreateDateValid, value);
        }

        /// <summary>
        /// Filled from LicenseManager.GetDaysRemaining, not from the RemainingDays in the cloud
        /// response that feeds LicenseRemainingDaysDisplayText.
        /// </summary>
        public int? LicenseRemainingDays
        {
            get => licenseRemainingDays;
            set => SetProperty(ref licenseRemainingDays, value);
        }

        public string LicenseDetails
        {
            get => licenseDetails;
            set => SetProperty(ref licenseDetails, value);
        }

        public string LicenseRemainingDaysDisplayText
        {
            get => licenseRemainingDaysDisplayText;
            set => SetProperty(ref licenseRemainingDaysDisplayText, value);
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public string UserDetails
        {
            get => userDetails;
            set => SetProperty(ref userDetails, value);
        }

        public bool IsUserDataValid
        {
            get => isUserDataValid;
            set => SetProperty(ref isUserDataValid, value);
        }

        #endregion Public Properties

        #region Public Commands

        public ICommand ImportLicenseCommand
        {
            get
            {
                // Created on first access and cached; the predicate reads the static
                // MainViewModel.Current instead of this page's MainViewModel property.
                return importLicenseCommand ??
                       (importLicenseCommand = new CommandHandler(async () => await ExecuteImportLicenseCommand(), () =>
                           !MainViewModel.Current.IsOfflineModeActive));
            }
        }

        public ICommand DownloadCredentialsCommand
        {
            get
            {
                // Enabled only online, with a valid key and serial number, and with all three
                // credentials passing local validation. For example, LicenseRemainingDays of 1
                // keeps it disabled, while 2 enables it.
                return downloadCredentialsCommand ??
                       (downloadCredentialsCommand = new CommandHandler(async () => await ExecuteDownloadCredentialsCommand(),
                           () => !MainViewModel.Current.IsOfflineModeActive && IsLicenseKeyValid &&
                                 IsLicenseSerialNumberValid && LicenseRemainingDays.HasValue &&
                                 LicenseRemainingDays.Value > 1 && LicenseUtilityCommon.IsUserNameValid(UserName) && LicenseUtilityCommon.IsEmailValid(Email) &&
                                 LicenseUtilityCommon.IsPasswordValid(Password)));
            }
        }

        public ICommand ChangeCredentialsCommand
        {
            get
            {
                // Needs a non-empty LicenseKey, so after remove-license-data clears the key this
                // command turns off.
                return changeCredentialsCommand ??
                       (changeCredentialsCommand = new CommandHandler(() => ExecuteChangeCredentialsCommand(),
                           () => !ParentViewModel.MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(LicenseKey)));
            }
        }

        public ICommand EmailCredentialsCommand
        {
            get
            {
                return emailCredentialsCommand ??
                       (emailCredentialsCommand = new CommandHandler(() => ExecuteEmailCredentialsCommand(),
                           () => !ParentViewModel.MainViewModel.IsOfflineModeActive));
            }
        }

        public ICommand RemoveLicenseDataCommand
        {
            get
            {
                // Disabled only in the free edition when the user name, email and password in
                // settings are all empty; the license key is not consulted.
                return removeLicenseDataCommand ??
                       (removeLicenseDataCommand = new CommandHandler(() => ExecuteRemoveLicenseDataCommand(),
                           () => !MainViewModel.IsFreeEditionProperty || !string.IsNullOrEmpty(Settings.Default.UserName) ||
                                 !string.IsNullOrEmpty(Settings.Default.Email) || !string.IsNullOrEmpty(Settings.Default.Password)));
            }
        }
        #endregion Public Commands

        #region Constructors

        /// <summary>
        /// Does no network work; all loading waits until the wizard calls RefreshAsync.
        /// </summary>
        public LicenseUtilityCredentialsViewModel(LicenseUtilityMainViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
            MainViewModel = parentViewModel.MainViewModel;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Settings are copied first because RefreshUserDetails validates these properties, and the
        /// steps are awaited in order so the user check runs after the license check.
        /// </summary>
        async Task IWizardPage.RefreshAsync()
        {
            UserName = Settings.Default.UserName;
            Email = Settings.Default.Email;
            Password = Settings.Default.Password;

            LicenseKey = LicenseManager.Current.GetLicenseKey();
            await RefreshLicenseDetails(LicenseKey);

            await RefreshUserDetails();
        }

        /// <summary>
        /// This page has nothing to persist, so it completes at once.
        /// </summary>
        Task IWizardPage.SaveChanges()
        {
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
        /// Runs the matching LicenseUtilityCommon validator for the three credential properties
        /// before the base class raises the change notification.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(UserName)) LicenseUtilityCommon.IsUserNameValid(UserName);
            if (propertyName == nameof(Email)) LicenseUtilityCommon.IsEmailValid(Email);
            if (propertyName == nameof(Password)) LicenseUtilityCommon.IsPasswordValid(Password);

            base.OnPropertyChanged(propertyName);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Rebuilds all license state for the given key and returns early at each failure point, so
        /// the page shows no valid license unless every check passes.
        /// </summary>
        private async Task RefreshLicenseDetails(string licenseKey)
        {
            try
            {
                // Resetting first means an empty key, an unreachable service or an invalid key all
                // leave the flags false and the texts cleared.
                IsLicenseKeyValid = false;
                IsCreateDateValid = false;
                IsLicenseSerialNumberValid = false;
                LicenseDetails = null;
                LicenseRemainingDaysDisplayText = null;
                LicenseRemainingDays = null;
                // An empty or null key returns here without a cloud call.
                if (string.IsNullOrEmpty(licenseKey)) return;

                var response = await LicenseManager.Current.CheckLicenseKeyV7Async(licenseKey);
                // A null response is treated as the cloud service being unavailable and is the
                // only case here that shows a message box.
                if (response == null)
                {
                    MessageBoxEx.Show(View, Resources.Error_CloudServicesNotAvailable, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                    return;
                }

                // A missing LicenseInfo, the error code LicenseInvalid, or an IsValid other than
                // true shows the enter-a-valid-key hint and leaves every flag false.
                if (response.LicenseInfo == null || response.Error == "LicenseInvalid" || response.LicenseInfo.IsValid != true)
                {
                    LicenseDetails = Resources.Text_EnterValidLicenseKey + Environment.NewLine + Resources.Text_EnsureCorrectLicenseKey;
                    return;
                }

                // Always true at this point, because the check above returns when LicenseInfo is
                // null.
                if (response.LicenseInfo != null)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(Resources.Text_LicenseCreatedAt + ": " + response.LicenseInfo.CreatedAt.ToShortDateString());
                    builder.AppendLine(Resources.Text_SerialNumber + ": " + response.LicenseInfo.Serial);
                    builder.AppendLine(Resources.Text_NumberOfDays + ": " + response.LicenseInfo.ValidDays);
                    builder.AppendLine(Resources.Text_LicenseRegisteredAt + ": " + response.LicenseInfo.InstalledAt.ToShortDateString());

                    // A null HasExpired counts as not expired. For an expired key the details are
                    // still shown, but IsLicenseKeyValid stays false.
                    if (response.LicenseInfo.HasExpired == true)
                    {
                        builder.AppendLine(Resources.Text_RemainingDays + ": " + response.LicenseInfo.RemainingDays + " - " + Resources.Text_LicenseHasExpired);
                        builder.AppendLine(Resources.Text_ActivationOrRestoreNotPossible);
                    }
                    else
                    {
                        builder.AppendLine(Resources.Text_RemainingDays + ": " + response.LicenseInfo.RemainingDays);
                        builder.AppendLine(Resources.Text_RestoreOrActivatePossible);
                        IsLicenseKeyValid = true;
                    }

                    // Trim drops the line break that the last AppendLine leaves at the end.
                    LicenseDetails = builder.ToString().Trim();
                    // RemainingDays needs a value here; if it is null, the exception goes to the
                    // catch block and the flags assigned after this line keep their reset values.
                    LicenseRemainingDaysDisplayText = $"{response.LicenseInfo.RemainingDays.Value}";
                    // Create date and serial number are checked by LicenseManager on the key
                    // returned in the response, separately from the cloud's IsValid result.
                    IsCreateDateValid = LicenseManager.Current.IsCreateDateValid(response.LicenseInfo.LicenseKey);
                    IsLicenseSerialNumberValid = LicenseManager.Current.IsSerialNumberValid(response.LicenseInfo.LicenseKey);
                    LicenseRemainingDays = LicenseManager.Current.GetDaysRemaining();
                    // Makes WPF query CanExecute again, so the command buttons reflect the new
                    // flags without waiting for user input.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception e)
            {
                // Failures are only traced; the page keeps whatever state was set before the
                // exception.
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.RefreshLicenseDetails failed: {e}", "Error");
            }
        }

        /// <summary>
        /// Resets the user text and flag, then asks the cloud about the credentials only when all
        /// three pass local validation; otherwise UserDetails stays null.
        /// </summary>
        private async Task RefreshUserDetails()
        {
            try
            {
                UserDetails = null;
                IsUserDataValid = false;

                if (LicenseUtilityCommon.IsUserNameValid(UserName) && LicenseUtilityCommon.IsEmailValid(Email) && LicenseUtilityCommon.IsPasswordValid(Password))
                {
                    var response = await LicenseManager.Current.CheckUserDataV7Async(UserName, Email, Password);

                    // The pattern match also covers a null response; success needs HasInfoText
                    // true and InfoText equal to Valid.
                    if (response is { HasInfoText: true } && response.InfoText == "Valid")
                    {
                        // A valid answer with no creation date is reported as a user not
                        // registered in the cloud, and IsUserDataValid stays false.
                        if (response.UserInfo?.CreatedAtDateTime == null)
                            UserDetails = Resources.Text_NewUserNotRegisteredInTheCloud;
                        else
                        {
                            UserDetails = Resources.Label_Nickname + ": " + UserName + Environment.NewLine +
                                          Resources.Label_Email + ": " + Email + Environment.NewLine +
                                          Resources.Text_UserCreatedAt + ": " +
                                          response.UserInfo.CreatedAtDateTime.Value.ToShortDateString() + Environment.NewLine +
                                          Resources.Text_ValidUser;
                            IsUserDataValid = true;
                        }
                    }
                    else
                    {
                        // The known error codes UserNotFound, EmailNotvalid and PasswordNotValid
                        // each get their own text; any other error code leaves UserDetails null,
                        // and a response without an error shows the generic check-failed text.
                        if (response is { HasError: true })
                        {
                            if (response.Error == "UserNotFound")
                                UserDetails = Resources.Label_Nickname + ": " + UserName + Environment.NewLine +
                                              Resources.Label_Email + ": " + Email + Environment.NewLine +
                                              Resources.Text_NewUserNotRegisteredInTheCloud;
                            else if (response.Error == "EmailNotvalid")
                                UserDetails = Resources.Text_UserRegistredInTheCloud + Environment.NewLine +
                                              Resources.Text_EmailNotValid;
                            else if (response.Error == "PasswordNotValid")
                                UserDetails = Resources.Text_UserRegistredInTheCloud + Environment.NewLine +
                                              Resources.Text_PasswordNotValid;
                        }
                        else
                            UserDetails = Resources.Text_CheckingTheUserDataFailed;
                    }
                }
            }
            catch (CloudAccessException e)
            {
                // Cloud access failures are traced as warnings using MessageEx; all other
                // exceptions are traced as errors.
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.RefreshUserDetails failed: {e.MessageEx}", "Warning");
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.RefreshUserDetails failed: {e}", "Error");
            }
        }

        /// <summary>
        /// LicenseKey first takes the value returned by the import helper. When the credentials
        /// dictionary has entries, its LicenseKey entry replaces that value and both checks run;
        /// otherwise no refresh happens.
        /// </summary>
        private async Task ExecuteImportLicenseCommand()
        {
            try
            {
                LicenseKey = LicenseUtilityCommon.ImportLicenseOrCredentials(ParentViewModel.View, out Dictionary<string, string> credentials);

                if (!credentials.IsNullOrEmpty())
                {
                    // The indexer throws when a key is missing, and that exception goes to the
                    // catch block; ?.Trim lets entries whose value is null through as null.
                    UserName = credentials["UserName"]?.Trim();
                    Email = credentials["Email"]?.Trim();
                    Password = credentials["Password"]?.Trim();
                    LicenseKey = credentials["LicenseKey"]?.Trim();

                    await RefreshLicenseDetails(LicenseKey);
                    await RefreshUserDetails();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.ExecuteImportLicenseCommand failed: {e}", "Error");
            }
        }

        private async Task ExecuteDownloadCredentialsCommand()
        {
            try
            {
                // Opens the progress indicator under this method's name, so the later
                // IncrementProgress and Close calls refer to the same indicator.
                ProgressInfoManager.Current.Open(View, 0, 2, 1, Resources.Progress_ProcessingRequest, null, nameof(ExecuteDownloadCredentialsCommand));
                var licenseResponse = await LicenseManager.Current.DownloadCredentialsV7Async(LicenseKey, UserName, Email, Password);
                // Both a null response and an error response show a dialog and return; the finally
                // block still closes the progress indicator.
                if (licenseResponse == null)
                {
                    MessageDialog.Show(View, Resources.Error_AnErrorOccured);
                    return;
                }

                if (licenseResponse.HasError)
                {
                    MessageDialog.Show(View, Resources.Error_AnErrorOccured + Environment.NewLine + licenseResponse.Error);
                    return;
                }

                ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDownloadCredentialsCommand));
                // Blocks the calling thread for 500 ms after the progress step, before the
                // indicator is closed.
                System.Threading.Thread.Sleep(500);
                // Closed before the save dialog opens; the later Close in finally runs again under
                // the same name.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDownloadCredentialsCommand));

                // The default file name is the current date in yyyy-MM-dd form followed by
                // _DorsaTia_Credentials.json.
                var dialog = new CommonSaveFileDialog
                {
                    Title = Resources.Text_SaveCredentials,
                    DefaultExtension = ".json",
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                    DefaultFileName = DateTime.Now.ToString("yyyy-MM-dd") + "_DorsaTia_Credentials.json"
                };

                // Nothing is written unless the user confirms the save dialog.
                if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
                {
                    // InfoText holds the credentials as Base64; the FromBase64String extension
                    // decodes it and the result is written as text to the chosen file.
                    var text = licenseResponse.InfoText.FromBase64String();
                    System.IO.File.WriteAllText(dialog.FileName, text);
                    MessageDialog.Show(Resources.Text_SaveCredentialsSuccessHint);
                }
            }
            catch (Exception e)
            {
                // Unlike the refresh methods, this command shows failures to the user, including
                // the exception message.
                MessageBoxEx.Show(View, Resources.Error_AnErrorOccured + " " + e.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDownloadCredentialsCommand));
            }
        }

        /// <summary>
        /// Navigation goes through the messenger as a message naming the target view model type, so
        /// this page holds no reference to the password page.
        /// </summary>
        private void ExecuteChangeCredentialsCommand()
        {
            // navigate to password view
            Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityPasswordViewModel)));
        }

        /// <summary>
        /// Same messenger path as the change-credentials command, naming the email credentials view
        /// model instead.
        /// </summary>
        private void ExecuteEmailCredentialsCommand()
        {
            // navigate to email credentials view
            Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityEmailCredentialsViewModel)));
        }

        private void ExecuteRemoveLicenseDataCommand()
        {
            try
            {
                // Any answer other than Yes leaves all data in place.
                if (MessageBoxEx.Show(View, Resources.Text_SureDeleteLicenseData, Resources.Text_RemoveLicenseData, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    return;

                // remove LicensKey from controls
                LicenseKey = null;
                // The page state is cleared before LicenseManager removes the stored data; if that
                // removal throws, the page already looks empty and the error is only traced.
                IsLicenseKeyValid = false;
                IsCreateDateValid = false;
                IsLicenseSerialNumberValid = false;
                LicenseDetails = null;
                LicenseRemainingDaysDisplayText = null;
                // remove credentials
                UserDetails = null;
                IsUserDataValid = false;
                // Removal of persisted data is left to LicenseManager; this page makes no further
                // call to settings.
                LicenseManager.Current.RemoveLicenseData();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.ExecuteRemoveLicenseDataCommand failed: {e}", "Error");
            }
        }
        #endregion Private Methods
    }
}
