/*
 * Backs a license-management window. It holds a license key and account credentials (user name,
 * email, password), derives validity flags and a details text from the key through
 * LicenseManager.Current, and exposes lazily created commands for the view to bind. Credentials
 * are loaded from Settings.Default when the view is attached, and written back on close, cancel,
 * register, restore and successful account updates. Online calls send the password's GetSHA1 form,
 * show progress through ProgressInfoManager, and report results with MessageBoxEx. Json.NET
 * serializes the instance itself for export and import. Of the properties declared here,
 * [JsonIgnore] leaves only LicenseKey, UserName, Email and Password in the file.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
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

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Implements the view model ManageLicenseViewModel. 
    /// </summary>
    public class ManageLicenseViewModel : ViewModelBase
    {
        #region [Properties]

        #region [Public]

        /// <summary>
        /// Invoked as the last step of ExecuteCloseCommand without a null check, so the view must
        /// assign it before CloseCommand can run.
        /// </summary>
        [JsonIgnore]
        public Action CloseAction { get; set; }

        /// <summary>
        /// Invoked at the end of ExecuteCancelCommand without a null check, so it must be assigned
        /// before CancelCommand can run.
        /// </summary>
        [JsonIgnore]
        public Action CancelAction { get; set; }

        /// <summary>
        /// Backing field for the key. ShowLicenseKeyInfo reads this field directly instead of the
        /// property, which gives the same value.
        /// </summary>
        private string licenseKey;
        public string LicenseKey
        {
            get => licenseKey;
            // The incoming value passes through LicenseUtilityCommon.TrimLicenseKey before it is
            // stored, so the field holds the returned form and not the raw input. This includes
            // imported keys and keys set from JSON.
            set => SetProperty(ref licenseKey, LicenseUtilityCommon.TrimLicenseKey(value));
        }

        /// <summary>
        /// Set from the local LicenseManager check whenever OnLicenseKeyChanged runs, and
        /// overwritten by the outcome of the check, register and restore commands. CloseCommand
        /// stays disabled while this is false.
        /// </summary>
        bool isLicenseKeyValid;
        [JsonIgnore]
        public bool IsLicenseKeyValid
        {
            get => isLicenseKeyValid;
            set => SetProperty(ref isLicenseKeyValid, value);
        }

        /// <summary>
        /// Set only in OnLicenseKeyChanged. UpdateEmailCommand and UpdatePasswordCommand are
        /// disabled while it is false, but UpdateUserNameCommand is not.
        /// </summary>
        bool isLicenseSerialNumberValid;
        [JsonIgnore]
        public bool IsLicenseSerialNumberValid
        {
            get => isLicenseSerialNumberValid;
            set => SetProperty(ref isLicenseSerialNumberValid, value);
        }

        /// <summary>
        /// Written only by OnLicenseKeyChanged, which builds it from the key's creation date, day
        /// count and serial number.
        /// </summary>
        string licenseDetails;
        [JsonIgnore]
        public string LicenseDetails
        {
            get => licenseDetails;
            set => SetProperty(ref licenseDetails, value);
        }

        string userName;
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        /// <summary>
        /// Held as entered. Only the GetSHA1 result is sent to LicenseManager, while
        /// Settings.Default and the exported JSON receive this plain property value.
        /// </summary>
        string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        /// <summary>
        /// Changed only by TogglePasswordVisibilityCommand, which flips it each time it runs.
        /// </summary>
        bool isPasswordVisible;
        [JsonIgnore]
        public bool IsPasswordVisible
        {
            get => isPasswordVisible;
            set => SetProperty(ref isPasswordVisible, value);
        }

        /// <summary>
        /// Parent view model, read by most canExecute predicates for IsOfflineModeActive. It is
        /// dereferenced without a null check there.
        /// </summary>
        [JsonIgnore]
        public MainViewModel MainViewModel { get; }
        #endregion [Public]
        #endregion [Properties]



        #region [Constructor]

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageLicenseViewModel"/> class.
        /// </summary>
        /// <param name="mainViewModel">The parent view model.</param>
        public ManageLicenseViewModel(MainViewModel mainViewModel)
        {
            // Only stores the parent. The credentials are not loaded here but in OnViewChanged,
            // once a window is attached.
            MainViewModel = mainViewModel;
        }
        #endregion


        /// <summary>
        /// Copies the stored credentials from Settings.Default into the properties before the base
        /// class handles the new view. Each assignment goes through the setters, so the
        /// property-change handling below runs for each value.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            this.UserName = Settings.Default.UserName;
            this.Email = Settings.Default.Email;
            this.Password = Settings.Default.Password;

            base.OnViewChanged(view);
        }


        /// <summary>
        /// Reacts to changes of the license key and the credentials.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Recomputes the key-derived flags and LicenseDetails before base.OnPropertyChanged
            // raises the notification for LicenseKey itself. ExecuteRegisterLicenseCommand relies
            // on this path by raising "LicenseKey" explicitly to refresh that state.
            if (propertyName == "LicenseKey")
            {
                OnLicenseKeyChanged(LicenseKey);
            }

            if (propertyName == "UserName")
            {
                LicenseUtilityCommon.IsUserNameValid(UserName);
            }

            if (propertyName == "Email")
            {
                LicenseUtilityCommon.IsEmailValid(Email);
            }

            if (propertyName == "Password")
            {
                LicenseUtilityCommon.IsPasswordValid(Password);
            }

            base.OnPropertyChanged(propertyName);
        }


        /// <summary>
        /// Derives IsLicenseKeyValid, IsLicenseSerialNumberValid and LicenseDetails from the given
        /// key. All four LicenseManager lookups run first, regardless of validity, and any
        /// exception from them is only traced. In that case, flags already assigned keep their new
        /// values and LicenseDetails keeps its old text.
        /// </summary>
        private void OnLicenseKeyChanged(string licenseKey)
        {
            try
            {
                IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);
                IsLicenseSerialNumberValid = LicenseManager.Current.IsSerialNumberValid(licenseKey);

                var createDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
                var validDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
                var serialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);
                var restorePossible = LicenseManager.Current.GetRestorePossible(licenseKey);

                // For a valid key, details are shown only when the date and serial number are
                // present and the day count is positive. A null validDays makes the lifted
                // comparison false. For example, a key with 365 days yields the created date,
                // "365" days and the serial number in one line.
                if (IsLicenseKeyValid)
                {
                    if (createDate != null && (validDays > 0 && serialNumber != null))
                    {
                        LicenseDetails = $"{Resources.Text_Created}: {createDate.Value.ToShortDateString()}  {Resources.Text_Duration}: {validDays} {Resources.Text_Days}  {Resources.Text_SerialNumber}: {serialNumber}";
                    }
                    else
                    {
                        LicenseDetails = Resources.Text_EnterValidLicenseKey;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(licenseKey))
                    {
                        LicenseDetails = Resources.Text_EnterValidLicenseKey;
                    }

                    // For a key the local check rejects, the creation date and restore-possible
                    // flag are shown when the same three values are present. This tells the user
                    // whether RestoreLicenseCommand can help. Otherwise LicenseDetails is set to
                    // the not-valid text.
                    if (createDate != null && (validDays > 0 && serialNumber != null))
                    {
                        var restorePossibleText = restorePossible ? Resources.Text_Yes : Resources.Text_No;
                        LicenseDetails = Resources.Text_CreateDate + ": " + createDate.Value.ToShortDateString() + "  " + Resources.Text_RestorePossible + ": " + restorePossibleText;
                    }
                    else
                    {
                        LicenseDetails = Resources.Text_LicenseKeyNotValid;
                    }
                }
            }

            catch (Exception exc)
            {
                Trace.WriteLine(String.Format("ManageLicenseViewModel.OnLicenseKeyChanged failed: {0}", exc), "Error");
            }
        }


        /// <summary>
        /// After a JSON import, shows a dialog for the imported key. Whether a restore is possible
        /// selects the message template, filled with the serial number as {0}, the day count as {1}
        /// and the creation date as {2}. Unlike OnLicenseKeyChanged, it refreshes only
        /// IsLicenseKeyValid, and shows nothing when any of the three values is null.
        /// </summary>
        private void ShowLicenseKeyInfo()
        {
            try
            {
                IsLicenseKeyValid = LicenseManager.Current.IsLicenseKeyValid(licenseKey);
                
                var createDate = LicenseManager.Current.GetLicenseCreateDate(licenseKey);
                var validDays = LicenseManager.Current.GetLicenseValidDays(licenseKey);
                var serialNumber = LicenseManager.Current.GetLicenseSerialNumber(licenseKey);
                var restorePossible = LicenseManager.Current.GetRestorePossible(licenseKey);

                // All three values must be non-null because their .Value accessors feed the format
                // call. A zero day count still shows a message here.
                if (createDate != null && validDays != null && serialNumber != null)
                {
                    var messageText = String.Format(restorePossible ? Resources.Message_RestoreLicensePossible : Resources.Message_LicenseHasExpired, serialNumber.Value, validDays.Value, createDate.Value.ToShortDateString());
                    MessageDialog.Show(View, messageText);
                }
            }

            catch (Exception exc)
            {
                Trace.WriteLine(String.Format("ManageLicenseViewModel.ShowLicenseKeyInfo failed: {0}", exc), "Error");
            }
        }


        #region [Commands]


        private ICommand checkLicenseCommand;
        [JsonIgnore]
        public ICommand CheckLicenseCommand
        {
            get
            {
                // Each command is created once, on first read, and cached in its field. The second
                // lambda is the canExecute predicate, evaluated again whenever the command's state
                // is queried, so it reflects current property values.
                if (checkLicenseCommand == null)
                {
                    checkLicenseCommand = new CommandHandler(() =>
                    {
                        ExecuteCheckLicenseCommand();
                    },
                    () =>
                    {
                        // The check is offered only outside the free edition and offline mode, and
                        // only when all three credentials are non-empty.
                        return !LicenseManager.Current.IsFreeEdition && !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Email) && !string.IsNullOrEmpty(this.Password);
                    });
                }

                return checkLicenseCommand;
            }
        }
        /// <summary>
        /// async void so the command delegate can start it without awaiting. Nothing observes
        /// failures, so the whole body is wrapped in try/catch.
        /// </summary>
        private async void ExecuteCheckLicenseCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(View, 0, 2, 1, Resources.Progress_LicenseCheckActive);

                // Sends the current key and credentials, with the password replaced by its GetSHA1
                // result, and waits for the service's answer.
                var licenseResponse = await LicenseManager.Current.CheckLicenseKeyAsync(LicenseKey, UserName, Email, Password.GetSHA1());
                // After the await, this blocks the thread the method resumed on for two seconds
                // while the progress display is still open.
                Thread.Sleep(2000);

                ProgressInfoManager.Current.Close();

                // Success requires an error-free response whose InfoText is exactly "Success",
                // compared by ordinal string equality. Only then is IsLicenseKeyValid set to true
                // and the registration date and remaining days shown.
                if (licenseResponse != null && !licenseResponse.HasError && licenseResponse.InfoText == "Success")
                {
                    IsLicenseKeyValid = true;

                    var infoText = string.Format("\n{0}: {1}\n{2}: {3}", Resources.Text_RegisteredAt, licenseResponse.LicenseInfo.InstalledAt, Resources.Text_RemainingDays, licenseResponse.LicenseInfo.RemainingDays);
                    MessageBoxEx.Show(View, Resources.Text_LicenseCheckSucceeded + infoText, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                else if (licenseResponse.HasError)
                {
                    IsLicenseKeyValid = false;
                    MessageBoxEx.Show(View, Resources.Text_LicenseCheckFailed + "\n\n" + licenseResponse.Error, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                else
                {
                    // Reached for a response without an error whose InfoText differs from
                    // "Success". IsLicenseKeyValid keeps its previous value in this case.
                    MessageBoxEx.Show(View, Resources.Text_LicenseCheckFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            catch (CloudAccessException cloudAccessExc)
            {
                // Service failures clear the flag, close the progress display and show the
                // exception's MessageEx text rather than Message.
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, cloudAccessExc.MessageEx, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            catch (Exception exc)
            {
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            finally
            {
                // Runs on every path, so Close is called again after the explicit closes in the
                // try and catch blocks.
                ProgressInfoManager.Current.Close();
            }
        }


        private ICommand checkLicenseOnlineCommand;
        [JsonIgnore]
        public ICommand CheckLicenseOnlineCommand
        {
            get
            {
                if (checkLicenseOnlineCommand == null)
                {
                    checkLicenseOnlineCommand = new CommandHandler(() =>
                    {
                        ExecuteCheckLicenseOnlineCommand();
                    },
                    () =>
                    {
                        // Same guard as CheckLicenseCommand, although the action only opens a web
                        // page.
                        return !LicenseManager.Current.IsFreeEdition && !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Email) && !string.IsNullOrEmpty(this.Password);
                    });
                }

                return checkLicenseOnlineCommand;
            }
        }
        private void ExecuteCheckLicenseOnlineCommand()
        {
            // Opens the fixed address with the system's default handler through Process.Start. No
            // key or credentials are passed.
            Process.Start("https://licenses.routeplanner.example/LicenseUtility");
        }

        private ICommand closeCommand;
        [JsonIgnore]
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new CommandHandler(() =>
                    {
                        ExecuteCloseCommand();
                    },
                    () =>
                    {
                        // Closing requires a key currently marked valid, non-empty credentials and
                        // online mode. Until then the user can only leave through CancelCommand.
                        return !MainViewModel.IsOfflineModeActive && IsLicenseKeyValid && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Email) && !string.IsNullOrEmpty(this.Password);
                    });
                }

                return closeCommand;
            }
        }
        /// <summary>
        /// Persists the credentials and the current key first, then notifies other components, then
        /// offers a JSON backup, and finally closes. A failure in the backup prompt is only traced,
        /// so CloseAction still runs.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            Settings.Default.UserName = UserName;
            Settings.Default.Email = Email;
            Settings.Default.Password = Password;
            Settings.Default.CurrentLicenseKey = LicenseKey;
            Settings.Default.Save();

            // Sent through the MvvmLight default messenger to any registered recipient. The
            // message is built with the negation of IsLicenseKeyValid, which is always true here
            // when the canExecute guard held.
            Messenger.Default.Send(new LicenseKeyChangedMessage(!IsLicenseKeyValid));

            try
            {
                var messageBoxResult = MessageBoxEx.Show(View, Resources.Hint_SaveCredentials, Resources.Subtitle_SaveYourCredentials, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    // Uses the same save dialog and serialization as ExportLicenseDataCommand.
                    // That method catches its own errors and reports them in a message box.
                    ExportLicenseData();
                }
            }

            catch (Exception exc)
            {
                Trace.WriteLine(String.Format("ManageLicenseViewModel.ExecuteCloseCommand failed: {0}", exc), "Error");
            }

            CloseAction();
        }


        private ICommand cancelCommand;
        [JsonIgnore]
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new CommandHandler(() =>
                    {
                        ExecuteCancelCommand();
                    },
                     () =>
                     {
                         return true;                        
                     });
                }

                return cancelCommand;
            }
        }
        /// <summary>
        /// Saves the edited credentials even on cancel, but not the license key.
        /// Settings.Default.CurrentLicenseKey keeps its earlier value.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Settings.Default.UserName = UserName;
            Settings.Default.Email = Email;
            Settings.Default.Password = Password;
            Settings.Default.Save();

            CancelAction();
        }


        private ICommand togglePasswordVisibilityCommand;
        [JsonIgnore]
        public ICommand TogglePasswordVisibilityCommand
        {
            get
            {
                if (togglePasswordVisibilityCommand == null)
                {
                    togglePasswordVisibilityCommand = new CommandHandler(() =>
                    {
                        ExecuteTogglePasswordVisibilityCommand();
                    },
                    () =>
                    {
                        // The toggle is disabled while the password is null or empty.
                        return !string.IsNullOrEmpty(Password);
                    });
                }

                return togglePasswordVisibilityCommand;
            }
        }
        private void ExecuteTogglePasswordVisibilityCommand()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }


        private ICommand importLicenseDataCommand;
        [JsonIgnore]
        public ICommand ImportLicenseDataCommand
        {
            get
            {
                if (importLicenseDataCommand == null)
                {
                    importLicenseDataCommand = new CommandHandler(() =>
                    {
                        ExecuteImportLicenseDataCommand();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return importLicenseDataCommand;
            }
        }
        /// <summary>
        /// Restores key and credentials from a JSON file written by ExportLicenseData. The file is
        /// deserialized into a temporary ManageLicenseViewModel, from which only the four
        /// serialized values are copied. Parse or read errors are reported in a message box.
        /// </summary>
        private void ExecuteImportLicenseDataCommand()
        {
            try
            {
                var openFileDialog = new CommonOpenFileDialog();
                openFileDialog.Title = Resources.Text_ImportLicenseData;
                openFileDialog.DefaultExtension = ".json";
                openFileDialog.EnsureFileExists = true;
                openFileDialog.EnsurePathExists = true;
                openFileDialog.EnsureValidNames = true;
                openFileDialog.DefaultFileName = "My-License.json";
                // Both the import and the export dialogs start in the user settings folder with
                // the same default name, so an exported file is found where it was saved.
                openFileDialog.InitialDirectory = PathHelper.GetUserSettingsFolder();

                if (CommonDialogHelper.ShowDialog(openFileDialog) == CommonFileDialogResult.Ok)
                {
                    if (File.Exists(openFileDialog.FileName))
                    {
                        var licenseData = File.ReadAllText(openFileDialog.FileName);
                        var licenseViewModel = JsonConvert.DeserializeObject<ManageLicenseViewModel>(licenseData);

                        if (licenseViewModel != null)
                        {
                            // The key is assigned before the credentials, and ShowLicenseKeyInfo
                            // runs after all four are set. Its dialog therefore reflects the
                            // imported key.
                            LicenseKey = licenseViewModel.LicenseKey;
                            UserName = licenseViewModel.UserName;
                            Email = licenseViewModel.Email;
                            Password = licenseViewModel.Password;

                            ShowLicenseKeyInfo();
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Error_AnErrorOccured + " " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        private ICommand exportLicenseDataCommand;
        [JsonIgnore]
        public ICommand ExportLicenseDataCommand
        {
            get
            {
                if (exportLicenseDataCommand == null)
                {
                    exportLicenseDataCommand = new CommandHandler(() =>
                    {
                        ExecuteExportLicenseDataCommand();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return exportLicenseDataCommand;
            }
        }
        private void ExecuteExportLicenseDataCommand()
        {
            ExportLicenseData();
        }

        /// <summary>
        /// Lets the user pick a target, then writes this instance as indented JSON. The
        /// [JsonIgnore] attributes limit the declared properties in the file to LicenseKey,
        /// UserName, Email and Password.
        /// </summary>
        private void ExportLicenseData()
        {
            try
            {
                var saveFileDialog = new CommonSaveFileDialog();
                saveFileDialog.Title = Resources.Title_ExportLicenseData;
                saveFileDialog.DefaultExtension = ".json";
                saveFileDialog.EnsureFileExists = false;
                saveFileDialog.EnsurePathExists = true;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.EnsureValidNames = true;
                saveFileDialog.DefaultFileName = "My-License.json";
                saveFileDialog.InitialDirectory = PathHelper.GetUserSettingsFolder();

                if (CommonDialogHelper.ShowDialog(saveFileDialog) == CommonFileDialogResult.Ok)
                {
                    // The dialog already asked about overwriting, so an existing file is deleted
                    // and then written fresh with WriteAllText.
                    if (File.Exists(saveFileDialog.FileName))
                        File.Delete(saveFileDialog.FileName);

                    var data = JsonConvert.SerializeObject(this, Formatting.Indented);
                    File.WriteAllText(saveFileDialog.FileName, data);

                    MessageDialog.Show(View, Resources.Hint_CreateCredentialsBackup);
                }
            }

            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Error_AnErrorOccured + " " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        private ICommand getSupportCommand;
        [JsonIgnore]
        public ICommand GetSupportCommand
        {
            get
            {
                if (getSupportCommand == null)
                {
                    getSupportCommand = new CommandHandler(() =>
                    {
                        ExecuteGetSupportCommand();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return getSupportCommand;
            }
        }
        private void ExecuteGetSupportCommand()
        {
            // Hands a fixed contact address to HelpManager. No license data is passed.
            HelpManager.DisplayHelpTopic("https://www.routeplanner.example/#kontakt");
        }


        private ICommand showOnlineHelpCommand;
        [JsonIgnore]
        public ICommand ShowOnlineHelpCommand
        {
            get
            {
                if (showOnlineHelpCommand == null)
                {
                    showOnlineHelpCommand = new CommandHandler(() =>
                    {
                        ExecuteShowOnlineHelpCommand();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return showOnlineHelpCommand;
            }
        }
        private void ExecuteShowOnlineHelpCommand()
        {
            // Hands a fixed help address to HelpManager.
            HelpManager.DisplayHelpTopic("https://www.routeplanner.example/lizenzen-verwalten");
        }


        private ICommand importLicenseCommand;
        [JsonIgnore]
        public ICommand ImportLicenseCommand
        {
            get
            {
                if (importLicenseCommand == null)
                {
                    importLicenseCommand = new CommandHandler(() =>
                    {
                        ExecuteImportLicenseCommand();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return importLicenseCommand;
            }
        }
        /// <summary>
        /// Loads a key from a license file chosen by the user. The current key is cleared first, so
        /// after a cancelled dialog, an empty file or a rejected key, LicenseKey stays null and the
        /// derived state reflects an empty key.
        /// </summary>
        private void ExecuteImportLicenseCommand()
        {
            try
            {
                LicenseKey = null;

                var openFileDialog = new CommonOpenFileDialog();
                openFileDialog.Title = Resources.Title_SelectALicenseFile;
                openFileDialog.DefaultExtension = ".lic";
                openFileDialog.IsFolderPicker = false;
                openFileDialog.Multiselect = false;
                openFileDialog.EnsureFileExists = true;
                openFileDialog.EnsurePathExists = true;
                openFileDialog.EnsureValidNames = true;
                openFileDialog.EnsureReadOnly = true;

                if (CommonDialogHelper.ShowDialog(openFileDialog) == CommonFileDialogResult.Ok)
                {
                    if (File.Exists(openFileDialog.FileName))
                    {
                        // The whole file text is taken as the key. The setter then passes it
                        // through TrimLicenseKey.
                        var licenseKey = File.ReadAllText(openFileDialog.FileName);

                        if (!string.IsNullOrEmpty(licenseKey))
                        {
                            var validDays = LicenseHelper.GetLicenseValidDays(licenseKey);
                            // The key is accepted only when LicenseHelper reports a positive day
                            // count. For example, 0 days leaves LicenseKey null, and 30 or 365
                            // days sets it.
                            if (validDays > 0 || validDays > 365)
                            {
                                LicenseKey = licenseKey;
                            }
                        }
                    }

                    else
                    {
                        // Shown only when the chosen path no longer exists at this point. The
                        // dialog's EnsureFileExists already rejects missing files when picking.
                        MessageBoxEx.Show(View, Resources.Error_SelectValidLicenseFile, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }

            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Error_AnErrorOccured + " " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        private ICommand registerLicenseCommand;
        [JsonIgnore]
        public ICommand RegisterLicenseCommand
        {
            get
            {
                if (registerLicenseCommand == null)
                {
                    registerLicenseCommand = new CommandHandler(() =>
                    {
                        ExecuteRegisterLicenseCommand();
                    },
                    () =>
                    {
                        // Registration needs online mode and non-empty credentials, but not a
                        // valid key. It is the step that makes a key count as registered.
                        return !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(this.Password);
                    });
                }

                return registerLicenseCommand;
            }
        }
        /// <summary>
        /// Registers the user and the key online in order. It saves the credentials, checks whether
        /// the key is already registered, adds the user, then adds the key to the license store. A
        /// failed step stops before the next one. At the end, the key-derived state is recomputed
        /// from the local check.
        /// </summary>
        private async void ExecuteRegisterLicenseCommand()
        {
            try
            {
                // Save the credentials to the current settings
                Settings.Default.UserName = UserName;
                Settings.Default.Email = Email;
                Settings.Default.Password = Password;
                Settings.Default.Save();

                ProgressInfoManager.Current.Open(View, 0, 4, 1, Resources.Progress_RegisterUser);

                try
                {
                    // Check whether the effective license key has already been registered
                    var licenseResponse = await LicenseManager.Current.CheckLicenseKeyAsync(LicenseKey, UserName, Email, Password.GetSHA1());
                    // An error-free response with a positive RemainingDays means the key is
                    // already registered, so the method returns early and the finally block closes
                    // progress. A null LicenseInfo makes the null-conditional comparison false,
                    // and registration continues.
                    if (licenseResponse != null && !licenseResponse.HasError)
                    {
                        if (licenseResponse.LicenseInfo?.RemainingDays > 0)
                        {
                            ProgressInfoManager.Current.Close();
                            MessageBoxEx.Show(View, Resources.Message_LicenseAlreadyRegistered + ": " + licenseResponse.LicenseInfo.InstalledAt, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }

                catch (CloudAccessException cloudAccessExc)
                {
                    // A CloudAccessException flagged IsInvalid is swallowed, so registration
                    // proceeds. Any other one clears the flag and is rethrown to the outer
                    // handler, which shows its MessageEx.
                    if (!cloudAccessExc.IsInvalid)
                    {
                        IsLicenseKeyValid = false;
                        throw cloudAccessExc;
                    }
                }

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_RegisterLicense);
                Thread.Sleep(500);

                // Finally, register the license key online
                var userAdded = await LicenseManager.Current.AddUserAsync(UserName, Email, Password.GetSHA1());
                Thread.Sleep(500);

                if (userAdded)
                {
                    ProgressInfoManager.Current.ReportProgress(Resources.Progress_RegisterLicense);

                    var licenseAdded = await LicenseManager.Current.AddLicenseToLicenseStoreAsync(LicenseKey, UserName, Email, Password.GetSHA1());
                    Thread.Sleep(500);
                    ProgressInfoManager.Current.Close();

                    if (licenseAdded)
                    {
                        IsLicenseKeyValid = true;
                        MessageBoxEx.Show(View, Resources.Text_RegisterLicenseSuccess, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    else
                    {
                        IsLicenseKeyValid = false;
                        MessageBoxEx.Show(View, Resources.Error_RegisterLicenseFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }

                else
                {
                    IsLicenseKeyValid = false;
                    MessageBoxEx.Show(View, Resources.Error_RegisterLicenseFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // Routes through the OnPropertyChanged override, which recomputes
                // IsLicenseKeyValid and LicenseDetails from LicenseManager's local check. The flag
                // just set from the online result can therefore be replaced.
                OnPropertyChanged("LicenseKey");
            }

            catch (CloudAccessException cloudAccessExc)
            {
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, cloudAccessExc.MessageEx, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            catch (Exception exc)
            {
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, Resources.Error_RegisterLicenseFailed + "\n\n" + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }


        private ICommand registerOnlineLicenseCommand;
        [JsonIgnore]
        public ICommand RegisterOnlineLicenseCommand
        {
            get
            {
                if (registerOnlineLicenseCommand == null)
                {
                    registerOnlineLicenseCommand = new CommandHandler(() =>
                    {
                        ExeceuteRegisterOnlineLicenseCommand();
                    },
                    () =>
                    {
                        // Same guard as RegisterLicenseCommand, although the action only opens a
                        // web page.
                        return !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(this.Password);
                    });
                }

                return registerOnlineLicenseCommand;
            }
        }
        private void ExeceuteRegisterOnlineLicenseCommand()
        {
            Process.Start("https://licenses.routeplanner.example/admin");
        }


        private ICommand restoreLicenseCommand;
        [JsonIgnore]
        public ICommand RestoreLicenseCommand
        {
            get
            {
                if (restoreLicenseCommand == null)
                {
                    restoreLicenseCommand = new CommandHandler(() =>
                    {
                        ExecuteRestoreLicenseCommand();
                    },
                    () =>
                    {
                        // Besides online mode and non-empty credentials, LicenseManager must
                        // report that the current key can be restored. That lookup runs each time
                        // the command state is queried.
                        return !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(Password) && LicenseManager.Current.GetRestorePossible(LicenseKey);
                    });
                }

                return restoreLicenseCommand;
            }
        }
        /// <summary>
        /// Restores a previously registered key online after saving the credentials. Only a
        /// response with InfoText exactly "Success" and a positive RemainingDays is stored through
        /// AddLicense and marks the key valid. For example, RemainingDays 0 produces the
        /// expired-license message instead.
        /// </summary>
        private async void ExecuteRestoreLicenseCommand()
        {
            try
            {
                // Save the credentials to the current settings
                Settings.Default.UserName = UserName;
                Settings.Default.Email = Email;
                Settings.Default.Password = Password;
                Settings.Default.Save();

                ProgressInfoManager.Current.Open(View, 0, 3, 1, Resources.Tooltip_RestoreLicense);
                Thread.Sleep(1000);

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_RegisterLicense);

                // Now, restore the license online 
                var licenseResponse = await LicenseManager.Current.RestoreLicenseAsync(LicenseKey, UserName, Email, Password.GetSHA1());
                Thread.Sleep(500);

                ProgressInfoManager.Current.Close();

                if (licenseResponse != null && licenseResponse.HasInfoText && licenseResponse.InfoText == "Success")
                {
                    // This saves the effective license key for subsequent license validation 
                    if (licenseResponse.LicenseInfo.RemainingDays > 0)
                    {
                        // Hands the whole response to LicenseManager so the restored license is
                        // available to later license checks.
                        LicenseManager.Current.AddLicense(licenseResponse);

                        IsLicenseKeyValid = true;
                        MessageBoxEx.Show(View, string.Format("{0}\n{1}: {2}", Resources.Text_RestoreLicenseSuccess, Resources.Text_RemainingDays, licenseResponse.LicenseInfo.RemainingDays), Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        IsLicenseKeyValid = false;
                        // Builds the expired-license message from the response's serial number,
                        // valid days and installation date, each appended as its own line.
                        var messageText = new System.Text.StringBuilder(Resources.Text_RestoringThisLicenseFailed);
                        messageText.AppendLine(string.Format("{0}: {1}", Resources.Text_LicenseNumber, licenseResponse.LicenseInfo.Serial));
                        messageText.AppendLine(string.Format("{0}: {1}", Resources.Text_NumberOfDays, licenseResponse.LicenseInfo.ValidDays));
                        messageText.AppendLine(Resources.Text_InstalledAt + ": " + licenseResponse.LicenseInfo.InstalledAt);
                        messageText.AppendLine(Resources.Text_StatusExpired);
                        MessageBoxEx.Show(View, messageText.ToString(), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }

                else
                {
                    // Reached for a null response, a missing InfoText or any InfoText other than
                    // "Success".
                    IsLicenseKeyValid = false;
                    MessageBoxEx.Show(View, Resources.Hint_RestoreLicenseFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            catch (CloudAccessException cloudAccessExc)
            {
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, cloudAccessExc.MessageEx, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            catch (Exception exc)
            {
                IsLicenseKeyValid = false;
                ProgressInfoManager.Current.Close();
                MessageBoxEx.Show(View, exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }


        private ICommand updateUserNameCommand;
        [JsonIgnore]
        public ICommand UpdateUserNameCommand
        {
            get
            {
                if (updateUserNameCommand == null)
                {
                    updateUserNameCommand = new CommandHandler(() =>
                    {
                        ExecuteUpdateUserNameCommand();
                    },
                    () =>
                    {
                        // The user-name change needs online mode and non-empty credentials, but
                        // not a valid serial number, unlike the email and password changes.
                        return !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(Password);
                    });
                }

                return updateUserNameCommand;
            }
        }
        /// <summary>
        /// Sends the current key and credentials to the service. Only after an error-free response
        /// is the new user name written to Settings.Default. There is no progress display here, and
        /// exceptions are shown directly in a message box.
        /// </summary>
        private async void ExecuteUpdateUserNameCommand()
        {
            try
            {
                var userResponse = await LicenseManager.Current.UpdateUserNameAsync(LicenseKey, UserName, Email, Password.GetSHA1());

                if (userResponse != null && !userResponse.HasError)
                {
                    Settings.Default.UserName = UserName;
                    Settings.Default.Save();

                    MessageBoxEx.Show(View, Resources.Text_NicknameModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                else
                {
                    MessageBoxEx.Show(View, Resources.Text_ModifyNicknameFailed, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Text_ModifyNicknameFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }


        private ICommand updateEmailCommand;
        [JsonIgnore]
        public ICommand UpdateEmailCommand
        {
            get
            {
                if (updateEmailCommand == null)
                {
                    updateEmailCommand = new CommandHandler(() =>
                    {
                        ExecuteUpdateEmailCommand();
                    },
                    () =>
                    {
                        // The email change is offered only when OnLicenseKeyChanged found the
                        // key's serial number valid.
                        return !MainViewModel.IsOfflineModeActive && IsLicenseSerialNumberValid && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(Password);
                    });
                }

                return updateEmailCommand;
            }
        }
        /// <summary>
        /// Like the user-name change, only Email is persisted, and only after an error-free
        /// response. The other stored credentials are left as they were.
        /// </summary>
        private async void ExecuteUpdateEmailCommand()
        {
            try
            {
                var userResponse = await LicenseManager.Current.UpdateEmailAsync(LicenseKey, UserName, Email, Password.GetSHA1());

                if (userResponse != null && !userResponse.HasError)
                {
                    Settings.Default.Email = Email;
                    Settings.Default.Save();

                    MessageBoxEx.Show(View, Resources.Text_EmailModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                else
                {
                    MessageBoxEx.Show(View, Resources.Text_ModifyingEmailFailed, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Text_ModifyingEmailFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }


        private ICommand updatePasswordCommand;
        [JsonIgnore]
        public ICommand UpdatePasswordCommand
        {
            get
            {
                if (updatePasswordCommand == null)
                {
                    updatePasswordCommand = new CommandHandler(() =>
                    {
                        ExecuteUpdatePasswordCommand();
                    },
                    () =>
                    {
                        // Same guard as UpdateEmailCommand, including the serial-number check.
                        return !MainViewModel.IsOfflineModeActive && IsLicenseSerialNumberValid && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(Password);
                    });
                }

                return updatePasswordCommand;
            }
        }
        /// <summary>
        /// The hash of the password currently entered is sent. After an error-free response, the
        /// plain property value is stored in Settings.Default.Password.
        /// </summary>
        private async void ExecuteUpdatePasswordCommand()
        {
            try
            {
                var userResponse = await LicenseManager.Current.UpdatePasswordAsync(LicenseKey, UserName, Email, Password.GetSHA1());

                if (userResponse != null && !userResponse.HasError)
                {
                    Settings.Default.Password = Password;
                    Settings.Default.Save();

                    MessageBoxEx.Show(View, Resources.Text_PasswordModifiedSuccessfully, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                else
                {
                    MessageBoxEx.Show(View, Resources.Text_ModifyingPasswordFailed, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(View, Resources.Text_ModifyingPasswordFailed + "\nError: " + exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        #endregion [Commands]
    }
}
