/*
 * Lets a user check a license key, either loaded from the license manager when the wizard page
 * refreshes or imported from a .lic or .json file, and shows license and user details for it.
 * Every path ends in CheckLicense. CheckLicense asks the license manager for an online check and
 * turns the response into display text and two validity flags. If the online response reports an
 * error, it falls back to reading the key locally. Any change to LicenseKey clears the shown
 * details and both flags through OnPropertyChanged, so a new key must be set before a check runs,
 * never after.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// LicenseUtilityCheckViewModel
    /// </summary>
    /// <seealso cref="DorsaTia.ViewModels.ViewModelBase" />
    /// <seealso cref="DorsaTia.ViewModels.IWizardPage" />
    public class LicenseUtilityCheckViewModel : ViewModelBase, IWizardPage
    {
        #region Variables

        /// <summary>
        /// Backing field for LicenseKey. It holds the value after
        /// LicenseUtilityCommon.TrimLicenseKey has run.
        /// </summary>
        private string licenseKey;
        /// <summary>
        /// Backing fields for the check results. OnPropertyChanged resets all four whenever
        /// LicenseKey changes, and CheckLicense fills them again.
        /// </summary>
        private bool isLicenseKeyValid;
        private string licenseDetails;
        private bool isUserDataValid;
        private string userDetails;
        /// <summary>
        /// Lazily created command instances, built on first access to their properties.
        /// </summary>
        private ICommand importLicenseCommand;
        private ICommand checkLicenseKeyCommand;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets the main view model.
        /// </summary>
        /// <value>
        /// The main view model.
        /// </value>
        public MainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Gets the parent view model.
        /// </summary>
        /// <value>
        /// The parent view model.
        /// </value>
        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        /// <value>
        /// The license key.
        /// </value>
        public string LicenseKey
        {
            get { return licenseKey; }
            // The incoming value is passed through LicenseUtilityCommon.TrimLicenseKey before it
            // is stored. Storing it also triggers the reset in OnPropertyChanged.
            set { SetProperty(ref licenseKey, LicenseUtilityCommon.TrimLicenseKey(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is license key valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is license key valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsLicenseKeyValid
        {
            get { return isLicenseKeyValid; }
            set { SetProperty(ref isLicenseKeyValid, value); }
        }

        /// <summary>
        /// Gets or sets the license details.
        /// </summary>
        /// <value>
        /// The license details.
        /// </value>
        public string LicenseDetails
        {
            get { return licenseDetails; }
            set { SetProperty(ref licenseDetails, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is user data valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is user data valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsUserDataValid
        {
            get { return isUserDataValid; }
            set { SetProperty(ref isUserDataValid, value); }
        }

        /// <summary>
        /// Gets or sets the user details.
        /// </summary>
        /// <value>
        /// The user details.
        /// </value>
        public string UserDetails
        {
            get { return userDetails; }
            set { SetProperty(ref userDetails, value); }
        }

        /// <summary>
        /// Gets the import license command.
        /// </summary>
        /// <value>
        /// The import license command.
        /// </value>
        public ICommand ImportLicenseCommand
        {
            get
            {
                if (importLicenseCommand == null)
                    importLicenseCommand = new CommandHandler(async () => await ExecuteImportLicenseCommand(), () => true);

                return importLicenseCommand;
            }
        }

        /// <summary>
        /// Gets the check license command.
        /// </summary>
        /// <value>
        /// The check license command.
        /// </value>
        public ICommand CheckLicenseKeyCommand
        {
            get
            {
                if (checkLicenseKeyCommand == null)
                    checkLicenseKeyCommand = new CommandHandler(() => ExecuteCheckLicenseKeyCommand(), () => !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(LicenseKey));
                return checkLicenseKeyCommand;
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseUtilityCheckViewModel"/> class.
        /// </summary>
        /// <param name="parentViewModel">The parent view model.</param>
        public LicenseUtilityCheckViewModel(LicenseUtilityMainViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
            // Takes the main view model from the parent, so the parent must be non-null and
            // already hold its MainViewModel.
            MainViewModel = parentViewModel.MainViewModel;
        }

        #endregion Constructor

        #region IWizardPage members

        /// <summary>
        /// Refreshes the data.
        /// </summary>
        /// <returns></returns>
        async Task IWizardPage.RefreshAsync()
        {
            // The stored license key is preferred. The interim key is used only when the stored
            // one is null or empty. Each assignment clears any previous check results before the
            // check below runs.
            LicenseKey = LicenseManager.Current.GetLicenseKey();
            if (string.IsNullOrEmpty(LicenseKey))
                LicenseKey = LicenseManager.Current.InterimsLicenseKey;

            await CheckLicense();
        }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        /// <returns></returns>
        Task IWizardPage.SaveChanges()
        {
            // This page has nothing to persist, so it returns an already completed task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the type of the previous view.
        /// </summary>
        /// <returns></returns>
        Type IWizardPage.GetPreviousView()
        {
            // Returns null, so this page reports no previous view type.
            return null;
        }

        #endregion IWizardPage members

        #region ViewModelBase members

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                // A new key invalidates everything derived from the old one. Details and flags are
                // cleared here, so the view never shows results that belong to a different key.
                case nameof(LicenseKey):
                    LicenseDetails = null;
                    IsLicenseKeyValid = false;
                    UserDetails = null;
                    IsUserDataValid = false;
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion ViewModelBase members

        #region Handle [Import License] command

        /// <summary>
        /// Executes the import license command.
        /// </summary>
        private async Task ExecuteImportLicenseCommand()
        {
            try
            {
                // Clearing the key first also clears the displayed results. A cancelled dialog or
                // a rejected file therefore leaves the page empty rather than showing the old key.
                LicenseKey = null;

                // Show file dialog
                var openFileDialog = new CommonOpenFileDialog
                {
                    Title = Resources.Title_SelectALicenseFile,
                    IsFolderPicker = false,
                    Multiselect = false,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                };
                // The first filter combines both supported types. The "all files" filter lets any
                // file be picked, but only .lic and .json extensions are acted on below. Other
                // extensions are ignored without a message.
                openFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.FileType_LicenseOrCredentials, "*.lic;*.json"));
                openFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.Text_License, "*.lic"));
                openFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.Text_Credentials, "*.json"));
                openFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.FileType_AllFiles, "*.*"));

                if (CommonDialogHelper.ShowDialog(openFileDialog) == CommonFileDialogResult.Ok)
                {
                    /// Check if file exists
                    if (File.Exists(openFileDialog.FileName))
                    {
                        // The extension is compared case-insensitively, so ".LIC" and ".lic"
                        // behave the same.
                        if (".lic".Equals(Path.GetExtension(openFileDialog.FileName), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The whole file text is taken as the key. The LicenseKey setter trims
                            // it later, once CheckLicenseKey accepts it.
                            string licenseKey = File.ReadAllText(openFileDialog.FileName);
                            await CheckLicenseKey(licenseKey);
                        }
                        else if (".json".Equals(Path.GetExtension(openFileDialog.FileName), StringComparison.InvariantCultureIgnoreCase))
                        {
                            string licenseDetails = File.ReadAllText(openFileDialog.FileName);
                            if (!string.IsNullOrEmpty(licenseDetails))
                            {
                                // The JSON must be a flat object of string values. Invalid JSON,
                                // or a missing "LicenseKey" entry on the line below, throws, and
                                // the catch at the end reports it in an error box.
                                var details = JsonConvert.DeserializeObject<Dictionary<string, string>>(licenseDetails);
                                if (!details.IsNullOrEmpty())
                                {
                                    string licenseKey = details["LicenseKey"];
                                    await CheckLicenseKey(licenseKey);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shown when the dialog returned a path that no longer exists as a file.
                        MessageBoxEx.Show(View, Resources.Error_SelectValidLicenseFile, Resources.Text_Error, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing the file ends here. The exception message
                // is appended to a generic error text.
                MessageBoxEx.Show(View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checks the license key.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        private async Task CheckLicenseKey(string licenseKey)
        {
            // Null or empty keys are dropped without any message, so the page stays cleared.
            if (!string.IsNullOrEmpty(licenseKey))
            {
                var validDays = LicenseHelper.GetLicenseValidDays(licenseKey);
                // Only keys for which LicenseHelper reports a positive number of valid days are
                // accepted. A result of 0 or less leaves the page cleared with no feedback.
                if (validDays > 0 || validDays > 365)
                {
                    // The key is assigned before the check because CheckLicense reads LicenseKey.
                    // This assignment also resets the previous results.
                    this.LicenseKey = licenseKey;
                    await CheckLicense();
                }
            }
        }

        #endregion Handle [Import License] command

        #region Handle [Check LicesnseKey] command

        /// <summary>
        /// Executes the check license key command.
        /// </summary>
        private async void ExecuteCheckLicenseKeyCommand()
        {
            // An async void command handler. CheckLicense catches its own exceptions, so none
            // escape from here.
            await CheckLicense();
        }

        /// <summary>
        /// Checks the license.
        /// </summary>
        private async Task CheckLicense()
        {
            try
            {
                // Both flags start false, so any path that does not set them explicitly reports an
                // invalid state.
                this.IsLicenseKeyValid = false;
                this.IsUserDataValid = false;

                // The progress display is tied to the instance name "CheckLicense", and every
                // later Increment and Close call uses that same name.
                ProgressInfoManager.Current.Open(View, 0, 2, 1, Resources.Progress_LicenseCheckActive, instanceName: nameof(CheckLicense));
                var licenseResponse = await LicenseManager.Current.CheckLicenseKeyV7Async(LicenseKey);
                ProgressInfoManager.Current.IncrementProgress(nameof(CheckLicense));

                // This blocks the calling thread for 500 ms after the progress increment, before
                // the progress display is closed.
                Thread.Sleep(500);
                ProgressInfoManager.Current.Close(instanceName: nameof(CheckLicense));

                // An online success needs a non-null response, no error flag, and an InfoText of
                // exactly "Success". A response without an error but with any other InfoText falls
                // through to the final else.
                if (licenseResponse != null && !licenseResponse.HasError && licenseResponse.InfoText == "Success")
                {
                    this.IsLicenseKeyValid = true;

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(Resources.Text_ThisLicenseIsValid ?? "");
                    sb.AppendLine($"{Resources.Text_SerialNumber}: {licenseResponse.LicenseInfo.Serial}");
                    sb.AppendLine($"{Resources.Text_CreateDate}: {licenseResponse.LicenseInfo.CreatedAt.ToShortDateString()}");
                    // An expired license still gets its details shown, but the key is marked
                    // invalid again.
                    if (licenseResponse.LicenseInfo?.HasExpired == true)
                    {
                        sb.AppendLine($"{Resources.Text_LicenseRegisteredAt}: {licenseResponse.LicenseInfo.InstalledAt.ToShortDateString()} - {Resources.Text_LicenseHasExpired}");
                        this.IsLicenseKeyValid = false;
                    }
                    else
                    {
                        sb.AppendLine($"{Resources.Text_LicenseRegisteredAt}: {licenseResponse.LicenseInfo.InstalledAt.ToShortDateString()}");
                    }
                    sb.AppendLine($"{Resources.Text_RemainingDays}: {licenseResponse.LicenseInfo.RemainingDays}");
                    this.LicenseDetails = sb.ToString().Trim();

                    sb.Clear();
                    // User data counts as valid only when the response carries a user with a
                    // non-empty name. Otherwise the nickname line shows the "invalid" text.
                    if (licenseResponse.UserInfo != null && !string.IsNullOrEmpty(licenseResponse.UserInfo.Name))
                    {
                        sb.AppendLine($"{Resources.Label_Nickname}: {licenseResponse.UserInfo.Name}");
                        sb.AppendLine($"{Resources.Label_Email}: {licenseResponse.UserInfo.Email}");
                        sb.AppendLine($"{Resources.Text_UserCreatedAt}: {licenseResponse.UserInfo.CreatedAt.ToShortDateString()}");
                        this.IsUserDataValid = true;
                    }
                    else
                    {
                        sb.AppendLine($"{Resources.Label_Nickname}: {Resources.Text_Invalid}");
                        this.IsUserDataValid = false;
                    }
                    this.UserDetails = sb.ToString().Trim();
                }
                else if (licenseResponse != null && licenseResponse.HasError)
                {
                    if (LicenseManager.Current.IsLicenseKeyValid(LicenseKey))
                    {
                        int? serialNumber = LicenseManager.Current.GetLicenseSerialNumber(LicenseKey);
                        DateTime? licenseCreateDate = LicenseManager.Current.GetLicenseCreateDate(LicenseKey);
                        int? validDays = LicenseManager.Current.GetLicenseValidDays(LicenseKey);
                        // The grace period runs 90 days from the creation date. For example, a key
                        // created 10 days ago has its deadline 80 days ahead, so the grace period
                        // is active. A key created 100 days ago had its deadline 10 days ago, so
                        // it is not.
                        bool isRegisterGraceTimeActive = licenseCreateDate != null && licenseCreateDate.Value.AddDays(90) > DateTime.Today;

                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(Resources.Text_ThisIsAValidLicenseKey);
                        sb.AppendLine($"{Resources.Text_SerialNumber}: {serialNumber.Value}");
                        sb.AppendLine($"{Resources.Text_CreateDate}: {licenseCreateDate.Value.ToShortDateString()}");
                        sb.AppendLine($"{Resources.Text_RemainingDays}: {validDays}");
                        sb.AppendLine(Resources.Text_LicenseNotRegistered);

                        if (isRegisterGraceTimeActive)
                        {
                            sb.AppendLine(Resources.Text_InitalRegistrationPossible);
                            // During the grace period an unregistered key is still treated as
                            // valid, so it can be registered for the first time.
                            this.IsLicenseKeyValid = true;
                        }
                        else
                        {
                            // Shows the deadline, which is the creation date plus 90 days.
                            sb.AppendLine($"{Resources.Text_InitialRegistrationWasValidBefore}: {licenseCreateDate.Value.AddDays(90).ToShortDateString()}");
                            sb.AppendLine(Resources.Text_RegistrationDeadlineExpired ?? "");
                            this.IsLicenseKeyValid = false;
                        }

                        this.LicenseDetails = sb.ToString().Trim();
                        this.UserDetails = Resources.Text_ThisLicenseNotYetRegisteredByAUser;
                        // The user flag is set to true even though no user is registered yet. The
                        // user text explains that the license is not yet registered.
                        this.IsUserDataValid = true;
                    }
                    else
                    {
                        // A key that fails local validation is shown as invalid, with no user
                        // data.
                        this.IsLicenseKeyValid = false;
                        this.LicenseDetails = Resources.Text_ThisLicenseIsInvalid;
                        this.UserDetails = null;
                        this.IsUserDataValid = false;
                    }
                }
                else
                {
                    // Reached when the response is null, or has no error but is not "Success".
                    // Only a message is shown, and both flags stay false from the reset at the
                    // start.
                    MessageBoxEx.Show(View, Resources.Text_LicenseCheckFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // An exception is written to the trace and the key is reported as invalid. The
                // user fields keep whatever state they had when the exception occurred.
                Trace.WriteLine($"LicenseUtilityCheckViewModel.ExecuteCheckLicenseKeyCommand failed: {ex}", "Error");
                this.IsLicenseKeyValid = false;
                this.LicenseDetails = Resources.Text_ThisLicenseIsInvalid;
            }
            finally
            {
                // Closes the progress display on every path, including when the online check
                // throws before the earlier Close call is reached.
                ProgressInfoManager.Current.Close(instanceName: nameof(CheckLicense));
            }
        }

        #endregion Handle [Check LicesnseKey] command
    }
}
