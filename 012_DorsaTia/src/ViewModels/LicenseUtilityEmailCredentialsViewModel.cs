/*
 * View model for a license-utility wizard page where the user asks the cloud service to e-mail
 * credentials, a password-reset link or an e-mail-address reset link. Loading the page, or
 * changing LicenseKey, AlternativeLicenseKey or SelectedEmailAction, runs RefreshLicenseDetails,
 * which queries LicenseManager.Current and fills the LicenseDetails and UserDetails texts and the
 * IsLicenseKeyValid and IsUserDataValid flags. Those flags, the entered values and the parent's
 * offline mode decide when each command can run. Each command checks that the cloud services are
 * reachable, sends its request, reports the result in a MessageDialog and, on success, closes the
 * wizard through the parent's CloseAction.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class LicenseUtilityEmailCredentialsViewModel : ViewModelBase, IWizardPage
    {
        public MainViewModel MainViewModel { get; private set; }

        public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// The parent must be non-null; its MainViewModel is cached here, while the commands read
        /// offline mode through ParentViewModel.MainViewModel.
        /// </summary>
        public LicenseUtilityEmailCredentialsViewModel(LicenseUtilityMainViewModel parentViewModel)
        {
            this.ParentViewModel = parentViewModel;
            this.MainViewModel = parentViewModel.MainViewModel;
        }

        /// <summary>
        /// Loads the saved e-mail and the current license key, starts the alternative key equal to
        /// the main key, then refreshes details for the main key so the page opens with current
        /// cloud data.
        /// </summary>
        async Task IWizardPage.RefreshAsync()
        {
            this.Email = Properties.Settings.Default.Email;
            this.LicenseKey = LicenseManager.Current.GetLicenseKey();
            this.AlternativeLicenseKey = this.LicenseKey;
            await this.RefreshLicenseDetails(this.LicenseKey);
        }

        Task IWizardPage.SaveChanges()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Going back in the wizard leads to the credentials page.
        /// </summary>
        Type IWizardPage.GetPreviousView()
        {
            return typeof(LicenseUtilityCredentialsViewModel);
        }

        /// <summary>
        /// Trims the edited key in its backing field before refreshing, so the cloud lookup and the
        /// later change notification both use the trimmed value without assigning the property
        /// again. Because the method is async void, base.OnPropertyChanged runs only after the
        /// awaited refresh finishes, so bindings hear of the change after the details are updated.
        /// For the action switch, reset password refreshes from the main key and forgot-e-mail from
        /// the alternative key; the two send-credentials actions cause no refresh.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "LicenseKey")
            {
                if (!string.IsNullOrEmpty(this.licenseKey))
                {
                    this.licenseKey = this.licenseKey.Trim();
                }

                await this.RefreshLicenseDetails(this.LicenseKey);
            }

            if (propertyName == "AlternativeLicenseKey")
            {
                if (!string.IsNullOrEmpty(this.alternativeLicenseKey))
                {
                    this.alternativeLicenseKey = this.alternativeLicenseKey.Trim();
                }

                await this.RefreshLicenseDetails(this.AlternativeLicenseKey);
            }

            if (propertyName == "SelectedEmailAction")
            {
                if (this.SelectedEmailAction == EmailActionEnum.EmailResetPassword)
                {
                    await this.RefreshLicenseDetails(this.LicenseKey);
                }
                else if (this.SelectedEmailAction == EmailActionEnum.EmailForgotEmailAddress)
                {
                    await this.RefreshLicenseDetails(this.AlternativeLicenseKey);
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Clears all four outputs first, so a failed or partial lookup never leaves an earlier
        /// key's details on screen and both flags stay false. The response is then classified in
        /// order: missing license info, a LicenseInvalid error or a LicenseNotRegistered info text
        /// gives the not-registered text; a license the service marks invalid gives the
        /// enter-a-valid-key hint; anything else lists the license data.
        /// </summary>
        private async Task RefreshLicenseDetails(string licenseKey)
        {
            try
            {
                this.LicenseDetails = null;
                this.UserDetails = null;
                this.IsLicenseKeyValid = false;
                this.IsUserDataValid = false;

                // A null result is treated as the cloud services being unavailable; the message
                // box is owned by this page's View.
                var v7Response = await LicenseManager.Current.CheckLicenseKeyV7Async(licenseKey);
                if (v7Response == null)
                {
                    CustomControls.MessageBoxEx.Show(this.View, Properties.Resources.Error_CloudServicesNotAvailable, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (v7Response.LicenseInfo is null || v7Response.Error == "LicenseInvalid" || v7Response.InfoText == "LicenseNotRegistered")
                {
                    this.LicenseDetails = Properties.Resources.Text_ValidLicenseKey + Environment.NewLine +
                        Properties.Resources.Text_NotRegisteredInTheCloud + Environment.NewLine +
                        Properties.Resources.Text_NoUserDataIsAvailable;
                    return;
                }

                if (v7Response.LicenseInfo is null || v7Response.Error == "LicenseInvalid" || v7Response.LicenseInfo.IsValid == false)
                {
                    this.LicenseDetails = Properties.Resources.Text_EnterValidLicenseKey + Environment.NewLine + 
                        Properties.Resources.Text_EnsureCorrectLicenseKey;
                    return;
                }

                if (v7Response.LicenseInfo is not null)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(Properties.Resources.Text_LicenseCreatedAt + @": " + v7Response.LicenseInfo.CreatedAt.ToShortDateString());
                    builder.AppendLine($@"{Properties.Resources.Text_SerialNumber}: {v7Response.LicenseInfo.Serial}");
                    builder.AppendLine($@"{Properties.Resources.Text_NumberOfDays}: {v7Response.LicenseInfo.ValidDays}");
                    builder.AppendLine(Properties.Resources.Text_LicenseRegisteredAt + @": " + v7Response.LicenseInfo.InstalledAt.ToShortDateString());
                    // An expired license still shows its details but leaves IsLicenseKeyValid
                    // false, which keeps ResetEmailAddessCommand disabled; only an unexpired
                    // license sets it true.
                    if (v7Response.LicenseInfo.HasExpired == true)
                    {
                        builder.AppendLine($@"{Properties.Resources.Text_RemainingDays}: {v7Response.LicenseInfo.RemainingDays} - {Properties.Resources.Text_LicenseHasExpired}");
                        builder.AppendLine(Properties.Resources.Text_ActivationOrRestoreNotPossible);
                    }
                    else
                    {
                        builder.AppendLine($@"{Properties.Resources.Text_RemainingDays}: {v7Response.LicenseInfo.RemainingDays}");
                        builder.AppendLine(Properties.Resources.Text_RestoreOrActivatePossible);

                        this.IsLicenseKeyValid = true;
                    }
                    // Trimming drops the trailing line break that AppendLine leaves after the last
                    // entry.
                    this.LicenseDetails = builder.ToString().Trim();
                }
                else
                {
                    this.LicenseDetails = null;
                }

                // User data is read regardless of expiry, so an expired license can still show its
                // owner and set IsUserDataValid.
                if (v7Response.UserInfo is not null)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine($@"{Properties.Resources.Text_Name}: " + v7Response.UserInfo.Name);
                    builder.AppendLine($@"{Properties.Resources.Label_Email}: " + v7Response.UserInfo.Email);
                    builder.AppendLine($@"{Properties.Resources.Text_UserCreatedAt}: " + v7Response.UserInfo.CreatedAt.ToShortDateString());
                    this.UserDetails = builder.ToString().Trim();
                    this.IsUserDataValid = true;
                }
            }
            catch (Exceptions.LicenseException)
            {
            }
            catch (Microsoft.Rest.Azure.CloudException)
            {
            }
            catch (Exception ex)
            {
                // Only exceptions other than LicenseException and CloudException reach this trace;
                // those two end the refresh silently, with the outputs left as far as they were
                // set.
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityEmailCredentialsViewModel.RefreshLicenseDetails failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Built on first read. Filling it also selects reset password as the default action; when
        /// SetProperty reports that change, OnPropertyChanged refreshes details for the main key.
        /// The values are the display texts for the four actions.
        /// </summary>
        public Dictionary<EmailActionEnum, string> EmailActions
        {
            get
            {
                if (this.emailActions == null)
                {
                    this.emailActions = new Dictionary<EmailActionEnum, string>();
                    this.emailActions.Add(EmailActionEnum.EmailResetPassword, Properties.Resources.EmailActions_IWantToResetMyPassword);
                    this.emailActions.Add(EmailActionEnum.EmailCredentialsByLicenseKey, Properties.Resources.EmailActions_SendMyCredentialsLicenseKey);
                    this.emailActions.Add(EmailActionEnum.EmailCredentialsByEmailAddress, Properties.Resources.EmailActions_SendMyCredentialsEmailAddress);
                    this.emailActions.Add(EmailActionEnum.EmailForgotEmailAddress, Properties.Resources.EmailActions_IForgotMyEmailAddress);

                    this.SelectedEmailAction = EmailActionEnum.EmailResetPassword;
                }

                return this.emailActions;
            }
        }
        private Dictionary<EmailActionEnum, string> emailActions;

        public EmailActionEnum SelectedEmailAction
        {
            get
            {
                return this.selectedEmailAction;
            }
            set
            {
                this.SetProperty(ref this.selectedEmailAction, value);
            }
        }
        private EmailActionEnum selectedEmailAction;

        public bool IsLicenseKeyValid
        {
            get
            {
                return this.isLicenseKeyValid;
            }
            set
            {
                this.SetProperty(ref this.isLicenseKeyValid, value);
            }
        }
        private bool isLicenseKeyValid;

        public string LicenseKey
        {
            get
            {
                return this.licenseKey;
            }
            set
            {
                this.SetProperty(ref this.licenseKey, value);
            }
        }
        private string licenseKey;

        public string LicenseDetails
        {
            get
            {
                return this.licenseDetails;
            }
            set
            {
                this.SetProperty(ref this.licenseDetails, value);
            }
        }
        private string licenseDetails;

        public bool IsUserDataValid
        {
            get
            {
                return this.isUserDataValid;
            }
            set
            {
                this.SetProperty(ref this.isUserDataValid, value);
            }
        }
        private bool isUserDataValid;

        public string UserDetails
        {
            get
            {
                return this.userDetails;
            }
            set
            {
                this.SetProperty(ref this.userDetails, value);
            }
        }
        private string userDetails;

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.SetProperty(ref this.email, value);
            }
        }
        private string email;

        #region Alternative License View

        /// <summary>
        /// Separate key and e-mail used only by the forgot-e-mail path, so editing them leaves
        /// LicenseKey and Email untouched.
        /// </summary>
        public string AlternativeLicenseKey
        {
            get
            {
                return this.alternativeLicenseKey;
            }
            set
            {
                this.SetProperty(ref this.alternativeLicenseKey, value);
            }
        }
        private string alternativeLicenseKey;

        public string AlternativeEmail
        {
            get
            {
                return this.alternativeEmail;
            }
            set
            {
                this.SetProperty(ref this.alternativeEmail, value);
            }
        }
        private string alternativeEmail;

        #endregion

        #region Commands

        /// <summary>
        /// Created once and reused. Enabled only while offline mode is off and Email passes
        /// IsEmailValid; the request carries the e-mail and no license key.
        /// </summary>
        public ICommand EmailCredentialsbyEmailCommand
        {
            get
            {
                return this.emailCredentialsbyEmailCommand ??= new CommandHandler(
                    async () => await this.ExecuteEmailCredentialsbyEmailCommand(),
                    () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive &&
                          LicenseUtilityCommon.IsEmailValid(this.Email)
                    );
            }
        }
        private ICommand emailCredentialsbyEmailCommand;
        private async Task ExecuteEmailCredentialsbyEmailCommand()
        {
            await this.RequestCredentials(Email, null);
        }

        /// <summary>
        /// Enabled when online and the main key passes LicenseManager's key check; the request
        /// carries the key and no e-mail.
        /// </summary>
        public ICommand EmailCredentialsByLicenseCommand
        {
            get
            {
                return this.emailCredentialsByLicenseCommand ??= new CommandHandler(
                    async () => await this.ExecuteEmailCredentialsByLicenseCommand(),
                    () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive &&
                          LicenseManager.Current.IsLicenseKeyValid(this.LicenseKey)
                    );
            }
        }
        private ICommand emailCredentialsByLicenseCommand;
        private async Task ExecuteEmailCredentialsByLicenseCommand()
        {
            await this.RequestCredentials(null, LicenseKey);
        }

        /// <summary>
        /// Same enabling rule as sending credentials by license key; the reset request needs only
        /// the main key.
        /// </summary>
        public ICommand ResetPasswordByEmailCommand
        {
            get
            {
                return this.resetPasswordByEmailCommand ??= new CommandHandler(
                    async () => await this.ExecuteResetPasswordByEmailCommand(),
                    () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive &&
                          LicenseManager.Current.IsLicenseKeyValid(this.LicenseKey)
                    );
            }
        }
        private ICommand resetPasswordByEmailCommand;
        private async Task ExecuteResetPasswordByEmailCommand()
        {
            await this.RequestPasswordReset(LicenseKey);
        }

        /// <summary>
        /// Callers pass exactly one of email or licenseKey. Returns false only when the cloud
        /// services cannot be reached; every other outcome, including a failed send or a traced
        /// exception, returns true. Only an InfoText of exactly Success counts as success; an error
        /// response shows the support text followed by the service's InfoText when present, and any
        /// other response shows the support text alone.
        /// </summary>
        private async Task<bool> RequestCredentials(string email, string licenseKey)
        {
            try
            {
                if (!await LicenseManager.Current.EnsureCloudSericesAreAvailable())
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_TheCloudServicesNotAvailable);
                    return false;
                }

                var response = await LicenseManager.Current.SendLicenseCredentialsByEmailAsync(email, licenseKey);
                if (response.InfoText == "Success")
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Text_EmailCredentialsSuccess);
                    // If CloseAction is unset, the null-conditional call skips closing and the
                    // page stays open.
                    this.ParentViewModel.CloseAction?.Invoke();
                }
                else if (response.HasError)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                    if (response.HasInfoText)
                    {
                        builder.AppendLine();
                        builder.AppendLine(response.InfoText);
                    }
                    Views.MessageDialog.Show(this.ParentViewModel.View, builder.ToString());
                }
                else
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityEmailCredentialsViewModel.RequestCredentials failed: {ex}", "Error");
            }
            return true;
        }

        /// <summary>
        /// Same flow and return values as RequestCredentials, but only the license key is sent and
        /// success shows the reset-password-link message.
        /// </summary>
        private async Task<bool> RequestPasswordReset(string licenseKey)
        {
            try
            {
                if (!await LicenseManager.Current.EnsureCloudSericesAreAvailable())
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_TheCloudServicesNotAvailable);
                    return false;
                }

                var response = await LicenseManager.Current.SendPasswordResetByEmailAsync(licenseKey);
                if (response.InfoText == "Success")
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Text_EmailWithResetPasswordLinkSentSuccessfully);
                    this.ParentViewModel.CloseAction?.Invoke();
                }
                else if (response.HasError)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                    if (response.HasInfoText)
                    {
                        builder.AppendLine();
                        builder.AppendLine(response.InfoText);
                    }
                    Views.MessageDialog.Show(this.ParentViewModel.View, builder.ToString());
                }
                else
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityEmailCredentialsViewModel.RequestPasswordReset failed: {ex}", "Error");
            }
            return true;
        }

        /// <summary>
        /// Stricter than the other commands: besides being online with a well-formed alternative
        /// key and alternative e-mail, the last refresh must have found an unexpired license and
        /// user data. That refresh runs when AlternativeLicenseKey changes or when forgot-e-mail is
        /// selected.
        /// </summary>
        public ICommand ResetEmailAddessCommand
        {
            get
            {
                return this.resetEmailAddessCommand ??= new CommandHandler(
                    async () => await this.ExecuteResetEmailAddessCommand(),
                    () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive &&
                          LicenseManager.Current.IsLicenseKeyValid(this.AlternativeLicenseKey) &&
                          LicenseUtilityCommon.IsEmailValid(this.AlternativeEmail) &&
                          this.IsLicenseKeyValid && this.IsUserDataValid
                    );
            }
        }
        private ICommand resetEmailAddessCommand;
        private async Task ExecuteResetEmailAddessCommand()
        {
            await this.RequestEmailReset(this.AlternativeLicenseKey, this.AlternativeEmail);
        }

        /// <summary>
        /// Follows the RequestCredentials pattern: false only when the cloud is unreachable,
        /// success only on an InfoText of Success, and the wizard closes only on success. The new
        /// address goes to the service together with the alternative license key.
        /// </summary>
        private async Task<bool> RequestEmailReset(string licenseKey, string alternativeEmail)
        {
            try
            {
                if (!await LicenseManager.Current.EnsureCloudSericesAreAvailable())
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_TheCloudServicesNotAvailable);
                    return false;
                }

                var response = await LicenseManager.Current.SendEmailResetByEmailAsync(licenseKey, alternativeEmail);
                if (response.InfoText == "Success")
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Text_EmailWithResetEmailAddressLinkSentSuccessfully);
                    this.ParentViewModel.CloseAction?.Invoke();
                }
                else if (response.HasError)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                    if (response.HasInfoText)
                    {
                        builder.AppendLine();
                        builder.AppendLine(response.InfoText);
                    }
                    Views.MessageDialog.Show(this.ParentViewModel.View, builder.ToString());
                }
                else
                {
                    Views.MessageDialog.Show(this.ParentViewModel.View, Properties.Resources.Error_SendingYourCredentialsFailedContactSupport);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityEmailCredentialsViewModel.RequestPasswordReset failed: {ex}", "Error");
            }
            return true;
        }


        #endregion
    }
}
