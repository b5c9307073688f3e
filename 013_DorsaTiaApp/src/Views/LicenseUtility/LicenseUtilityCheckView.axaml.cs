/*
 * Shows a license key's status on a license-utility wizard page and lets the user check it or
 * import it. Activating the page, clicking Check or importing a usable key all go through
 * CheckLicenseAsync. That method clears Details, validates the key locally, asks LicenseManager
 * about it, then hands the response to ShowRegisteredLicense or ShowUnregisteredLicense. Offline
 * mode makes the key box read-only and keeps the Check button disabled.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility
{
    public partial class LicenseUtilityCheckView : WizardPageBase
    {
        const string FortschrittPruefen = "LizenzWerkzeugPruefen";

        public LicenseUtilityCheckView()
        {
            InitializeComponent();

            // Re-evaluates the Check button on every edit, so it follows the trimmed key as the
            // user types.
            KeyBox.TextChanged += (_, _) => UpdateCheckButtonEnabled();
        }

        public override void OnPageActivated()
        {
            // Prefers the stored license key, falls back to the interim key, and finally to an
            // empty box.
            KeyBox.Text = LicenseManager?.GetLicenseKey() ?? LicenseManager?.InterimsLicenseKey ?? "";
            KeyBox.IsReadOnly = IsOfflineModeActive;
            UpdateCheckButtonEnabled();
            // Runs the check without awaiting it, so page activation is not blocked; its errors
            // are handled inside CheckLicenseAsync.
            _ = CheckLicenseAsync();
        }

        void UpdateCheckButtonEnabled()
        {
            string key = LicenseUtilityRules.TrimLicenseKey(KeyBox?.Text);
            // Disabled while offline or whenever trimming yields no key.
            CheckButton.IsEnabled = !IsOfflineModeActive && key is not null;
        }

        async void OnImportClick(object? sender, RoutedEventArgs e)
        {
            ImportedCredentials? credentials = await LicenseUtilityCommon.ImportLicenseOrCredentialsAsync(this);
            // A null result ends the import without any message.
            if (credentials is null)
                return;

            if (credentials.LicenseKey is null)
            {
                Avalonia.Controls.Window? owner = OwnerWindow;
                if (owner is not null)
                    await MessageBox.ShowAsync(owner, L("Licc_SelectValidLicenseFile"), L("Licc_ErrorTitle"), MessageBoxIcon.Error);
                return;
            }

            int? validDays = LicenseHelper.GetLicenseValidDays(credentials.LicenseKey);
            // Keys with no readable validity, or with zero or negative days, are dropped silently
            // and the box keeps its previous text.
            if (validDays is null || validDays is <= 0)
                return;

            KeyBox.Text = credentials.LicenseKey;
            UpdateCheckButtonEnabled();
            await CheckLicenseAsync();
        }

        async void OnCheckClick(object? sender, RoutedEventArgs e)
        {
            await CheckLicenseAsync();
        }

        async Task CheckLicenseAsync()
        {
            string? requestedKey = LicenseUtilityRules.TrimLicenseKey(KeyBox?.Text);

            // Clearing first ensures no result from an earlier key stays visible when this call
            // returns early.
            Details.Clear();
            if (LicenseManager is null)
                return;

            if (requestedKey is null || LicenseHelper.IsSerialNumberValid(requestedKey) == false)
            {
                // An empty key shows nothing, while a non-empty key that fails the local serial
                // check is reported as invalid without asking the server.
                if (requestedKey is not null)
                    Details.Update(L("Licc_ThisLicenseIsInvalid"), null, false, false);
                return;
            }

            try
            {
                Progress.Open(L("Licc_ProgressLicenseCheckActive"), 0, 2, 1, FortschrittPruefen);
                LicenseResponse response = await LicenseManager.CheckLicenseKeyV7Async(requestedKey);
                Progress.Increment(FortschrittPruefen);
                // Keeps the incremented progress shown for half a second before it closes.
                await Task.Delay(500);
                Progress.Close(FortschrittPruefen);

                // Counts as registered only when there is no error and InfoText is exactly
                // "Success".
                if (response is not null && response.HasError == false && response.InfoText == "Success")
                {
                    ShowRegisteredLicense(response);
                    return;
                }

                if (response is not null && response.HasError)
                {
                    ShowUnregisteredLicense(requestedKey!);
                    return;
                }

                // Reached for a null response, or one without an error whose InfoText is not
                // "Success"; it shows a message box and leaves Details empty.
                Avalonia.Controls.Window? owner = OwnerWindow;
                if (owner is not null)
                    await MessageBox.ShowAsync(owner, L("Licc_LicenseCheckFailed"), L("Licc_ErrorTitle"), MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityCheckView.CheckLicenseAsync failed: {ex.Message}", "Error");
                Details.Update(L("Licc_ThisLicenseIsInvalid"), null, false, false);
            }
            finally
            {
                // Closes the progress even when the check throws before the Close call in the try
                // block.
                Progress.Close(FortschrittPruefen);
            }
        }

        void ShowRegisteredLicense(LicenseResponse response)
        {
            LicenseInfo? info = response.LicenseInfo;
            bool licenseValid = true;

            StringBuilder licenseText = new();
            licenseText.AppendLine(L("Licc_ThisLicenseIsValid"));
            licenseText.AppendLine(L("Licc_SerialNumber", info?.Serial));
            licenseText.AppendLine(L("Licc_CreateDate", AsDate(info?.CreatedAt)));
            // Only an explicit HasExpired of true marks the license invalid, so missing info still
            // counts as valid.
            if (info?.HasExpired == true)
            {
                licenseText.AppendLine(L("Licc_LicenseRegisteredAtExpired", AsDate(info.InstalledAt)));
                licenseValid = false;
            }
            else
            {
                licenseText.AppendLine(L("Licc_LicenseRegisteredAt", AsDate(info?.InstalledAt)));
            }
            licenseText.AppendLine(L("Licc_RemainingDays", info?.RemainingDays));

            string userText;
            bool userValid;
            // The user part counts as valid only when a non-empty name is returned.
            if (response.UserInfo is not null && !string.IsNullOrEmpty(response.UserInfo.Name))
            {
                StringBuilder userDescription = new();
                userDescription.AppendLine(L("Licc_UserNickname", response.UserInfo.Name));
                userDescription.AppendLine(L("Licc_UserEmail", response.UserInfo.Email));
                userDescription.AppendLine(L("Licc_UserCreatedAt", AsDate(response.UserInfo.CreatedAt)));
                userText = userDescription.ToString();
                userValid = true;
            }
            else
            {
                userText = L("Licc_UserNicknameInvalid");
                userValid = false;
            }

            Details.Update(licenseText.ToString(), userText, licenseValid, userValid);
        }

        void ShowUnregisteredLicense(string key)
        {
            int? serialNumber = LicenseHelper.GetLicenseSerialNumber(key);
            DateTime? createDate = LicenseHelper.GetLicenseCreateDate(key);
            int? validDays = LicenseHelper.GetLicenseValidDays(key);
            // The remaining-days value may be null and is still shown, but a missing serial or
            // create date makes the whole key invalid.
            if (serialNumber is null || createDate is null)
            {
                Details.Update(L("Licc_ThisLicenseIsInvalid"), null, false, false);
                return;
            }

            // The first registration deadline is 90 days after creation. A key created 30 days ago
            // still has 60 days left; one created 100 days ago is past its deadline. Because the
            // comparison is strict, a deadline equal to today counts as passed.
            DateTime lastRegistrationDate = createDate.Value.AddDays(90);
            bool registrationPossible = lastRegistrationDate > DateTime.Today;
            StringBuilder licenseText = new();
            licenseText.AppendLine(L("Licc_ThisIsAValidLicenseKey"));
            licenseText.AppendLine(L("Licc_SerialNumber", serialNumber.Value));
            licenseText.AppendLine(L("Licc_CreateDate", createDate.Value));
            licenseText.AppendLine(L("Licc_RemainingDays", validDays));
            licenseText.AppendLine(L("Licc_LicenseNotRegistered"));
            if (registrationPossible)
            {
                licenseText.AppendLine(L("Licc_InitialRegistrationPossible"));
            }
            else
            {
                licenseText.AppendLine(L("Licc_InitialRegistrationValidBefore", lastRegistrationDate));
                licenseText.AppendLine(L("Licc_RegistrationDeadlineExpired"));
            }

            // The license flag follows whether registration is still possible, while the user part
            // is always marked valid.
            Details.Update(licenseText.ToString(), L("Licc_LicenseNotYetRegisteredByUser"), registrationPossible, true);
        }

        static object? AsDate(string? value)
        {
            // Returns a DateTime when the text parses and otherwise the original string, so null
            // stays null.
            return DateTime.TryParse(value, out DateTime date) ? date : value;
        }
    }
}
