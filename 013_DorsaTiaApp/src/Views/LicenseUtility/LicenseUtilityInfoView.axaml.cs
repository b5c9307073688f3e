/*
 * Shows the current license and user account state on a wizard page and offers buy, register,
 * activate, credentials and check actions. On activation it fills a validity bar and a details
 * view from the license manager and stored settings, then enables or disables the buttons by
 * offline mode. Refresh then starts an unawaited cloud query that, on a "Valid" answer with a
 * creation date, rewrites the user block. The _abrufNr counter ensures only the newest query
 * writes to the view. When the stored key differs from the manager's key, license values are
 * decoded from the key itself.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility
{
    public partial class LicenseUtilityInfoView : WizardPageBase
    {
        /// <summary>
        /// Incremented by each Refresh and handed to NachladenBenutzerdatumAsync, so a late reply
        /// from an earlier refresh is discarded.
        /// </summary>
        private int _abrufNr;

        public LicenseUtilityInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the wizard shows this page; it rereads all state each time rather than
        /// caching it.
        /// </summary>
        public override void OnPageActivated()
        {
            Refresh();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // In offline mode all five actions are disabled, Buy included.
            bool allow = !IsOfflineModeActive;

            foreach (var name in new[]
                     {
                         "BuyButton", "RegisterButton", "ActivateButton",
                         "CredentialsButton", "CheckButton"
                     })
            {
                var b = this.FindControl<Button>(name);
                // A control that cannot be found is skipped rather than causing an error.
                if (b != null) b.IsEnabled = allow;
            }
        }
        private void Refresh()
        {
            var lic = LicenseManager;

            // The null-forgiving operator assumes the XAML defines these names; a missing one
            // would throw on first use.
            var validityBar = this.FindControl<ProgressBar>("ValidityBar")!;
            var validityText = this.FindControl<TextBlock>("ValidityText")!;
            var details = this.FindControl<LicenseUtilityDetailsView>("Details")!;

            var key = LicenseUtilityRules.TrimLicenseKey(lic?.GetLicenseKey());

            // No manager, no key, or a key failing the serial check gives an empty 0–100 bar
            // coloured for a null remaining count, dimmed "no active license" text and cleared
            // details; no cloud query starts in this case.
            if (lic == null || key == null || !LicenseHelper.IsSerialNumberValid(key))
            {
                validityBar.Minimum = 0;
                validityBar.Maximum = 100;
                validityBar.Value = 0;
                validityBar.Foreground = new Avalonia.Media.SolidColorBrush(
                    LicenseUtilityRules.LicenseExpirationColor(null));

                validityText.Text = L("Lic_NoActiveLicense");
                validityText.Opacity = 0.5;

                details.Clear();
                return;
            }

            // Ordinal comparison, so a difference only in case still counts as fallback; in that
            // case duration is decoded from the key and remaining days stay unknown.
            var fallback = !string.Equals(key, lic.LicenseKey, StringComparison.Ordinal);

            var validDays = fallback ? LicenseHelper.GetLicenseValidDays(key) : lic.ValidDays;

            var remainingDays = fallback ? null : lic.RemainingDays;

            validityBar.Minimum = 0;
            // Without a known duration the range falls back to 0–100, and an unknown remaining
            // count shows as 0, so in fallback the bar is empty; e.g. 365 valid and 120 remaining
            // days fill about a third.
            validityBar.Maximum = validDays ?? 100;
            validityBar.Value = remainingDays ?? 0;

            validityBar.Foreground = new Avalonia.Media.SolidColorBrush(
                LicenseUtilityRules.LicenseExpirationColor(remainingDays));

            validityText.Opacity = 1.0;
            validityText.Text = L("Licc_DurationRemaining", validDays, remainingDays);

            var userDetails = BuildUserDetails(out var userValid);

            details.Update(
                BuildLicenseDetails(lic, key, fallback),
                userDetails,
                lic.HasValidLicense,
                userValid);

            // Not awaited; incrementing _abrufNr here invalidates any query still pending from an
            // earlier Refresh, and the method catches its own exceptions.
            _ = NachladenBenutzerdatumAsync(lic.HasValidLicense, ++_abrufNr);
        }
        private async Task NachladenBenutzerdatumAsync(
            bool licenseValid,
            int abrufNr)
        {
            // OFFLINE: never hit the cloud - the userdate check is a       
            // purely cosmetic enrichment of the user block (its result    
            // is neither persisted nor gates anything validity-relevant). 
            if (IsOfflineModeActive) return;

            // Unlike BuildUserDetails, the password is also required, and all three values must
            // pass the rule checks before any request is sent.
            var userName = Settings?.Get("UserName", "") ?? "";
            var email = Settings?.Get("Email", "") ?? "";
            var pass = Settings?.Get("Password", "") ?? "";

            if (!LicenseUtilityRules.IsUserNameValid(userName) ||
                !LicenseUtilityRules.IsEmailValid(email) ||
                !LicenseUtilityRules.IsPasswordValid(pass))
                return;

            // Without a service provider or a registered cloud service the enrichment is silently
            // skipped.
            var cloud = App.Services?.GetService<CloudLicenseService>();
            if (cloud == null) return;

            try
            {
                var response = await cloud.PostUserAsync(
                    new UserRequest
                    {
                        Action = UserRequest.ActionEnum.CheckUserData,
                        UserInfo = new UserInfo
                        {
                            Name = userName,
                            Email = email,
                            PWH = LicenseHelper.GetSha1(pass)
                        }
                    });

                // Only an exact, case-sensitive "Valid" counts; any other answer leaves the user
                // block written by Refresh.
                if (response == null ||
                    !response.HasInfoText ||
                    response.InfoText != "Valid")
                    return;

                var createdAt = response.UserInfo?.CreatedAtDateTime;
                if (createdAt == null)
                    return;

                // React only to the latest query 

                if (abrufNr != _abrufNr)
                    return;

                // Same lines as BuildUserDetails plus the account creation date, always ending
                // with the valid-user line.
                var localText = new System.Text.StringBuilder();

                localText.AppendLine(
                    L("Licc_UserNickname", userName));

                localText.AppendLine(
                    L("Licc_UserEmail", email));

                localText.AppendLine(
                    L("Licc_UserCreatedAt", createdAt));

                localText.AppendLine(
                    L("Licc_ValidUser"));

                var details = this
                    .FindControl<LicenseUtilityDetailsView>("Details")!;

                // Keeps the license text currently shown, so only the user block changes and its
                // validity flag is forced to true.
                details.Update(
                    details.LicenseText,
                    localText.ToString(),
                    licenseValid,
                    true);
            }
            catch (Exception ex)
            {
                // Failures are only traced as warnings; the view keeps what Refresh wrote.
                Trace.WriteLine(
                    "LicenseUtilityInfoView.NachladenBenutzerdatum failed: " +
                    ex.Message,
                    "Warning");
            }
        }
        /// <summary>
        /// When nurVorgemerkt is true, creation date and serial are decoded from the key and no
        /// registration date is shown.
        /// </summary>
        private string BuildLicenseDetails(
            LicenseManager lic,
            string key,
            bool nurVorgemerkt)
        {
            var sb = new System.Text.StringBuilder();

            var created = nurVorgemerkt
                ? LicenseHelper.GetLicenseCreateDate(key)
                : lic.CreatedAt;

            var serial = nurVorgemerkt
                ? LicenseHelper.GetLicenseSerialNumber(key)
                : lic.SerialNumber;

            var registered = nurVorgemerkt
                ? null
                : lic.InstalledAt;

            if (created != null)
                sb.AppendLine(L("Licc_LicenseCreatedAt", created.Value));

            if (serial != null)
                sb.AppendLine(L("Licc_SerialNumber", serial.Value));

            // Activation counts as valid only for the manager's own key with more than zero
            // remaining days; a null RemainingDays compares false and is treated as expired.
            var activationValid =
                !nurVorgemerkt &&
                lic.RemainingDays > 0;

            if (registered != null)
                sb.AppendLine(
                    activationValid
                        ? L("Licc_RegisteredAt", registered.Value)
                        : L("Licc_RegisteredAtExpired", registered.Value));

            sb.AppendLine(
                activationValid
                    ? L("Licc_RestoreActivationPossible")
                    : L("Licc_ActivationRestoreNotPossible"));

            // Trim drops the trailing newline left by the last AppendLine.
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Returns null when user name and email are both empty, but valid is still assigned from
        /// the rule checks in that case.
        /// </summary>
        private string? BuildUserDetails(out bool valid)
        {
            var userName = Settings?.Get("UserName", "") ?? "";
            var email = Settings?.Get("Email", "") ?? "";

            valid =
                LicenseUtilityRules.IsUserNameValid(userName) &&
                LicenseUtilityRules.IsEmailValid(email);

            if (string.IsNullOrEmpty(userName) &&
                string.IsNullOrEmpty(email))
                return null;

            var sb = new System.Text.StringBuilder();

            sb.AppendLine(L("Licc_UserNickname", userName));
            sb.AppendLine(L("Licc_UserEmail", email));
            sb.AppendLine(valid
                ? L("Licc_ValidUser")
                : L("Licc_NewUserNotRegistered"));

            return sb.ToString().Trim();
        }

        private void OnBuyClick(object sender, RoutedEventArgs e)
        {
            // Picks the German shop page when the UI language is "de", otherwise the English one.
            var lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            OpenUrl(lang.Equals("de", StringComparison.OrdinalIgnoreCase)
                ? "https://www.routeshop.example/produkt/pro-edition"
                : "https://www.routeshop.example/en/produkt/pro-edition-en");
        }

        /// <summary>
        /// Each handler asks the wizard host to switch to a named page; nothing happens if
        /// NavigateTo is null.
        /// </summary>
        private void OnRegisterClick(object sender, RoutedEventArgs e) => NavigateTo?.Invoke("Register");
        private void OnActivateClick(object sender, RoutedEventArgs e) => NavigateTo?.Invoke("Activate");
        private void OnCredentialsClick(object sender, RoutedEventArgs e) => NavigateTo?.Invoke("Credentials");
        private void OnCheckClick(object sender, RoutedEventArgs e) => NavigateTo?.Invoke("Check");

        private static void OpenUrl(string url)
        {
            // UseShellExecute hands the URL to the operating system's default handler; failures
            // are traced, not shown to the user.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch (Exception ex) { Trace.WriteLine("OpenUrl failed: " + ex.Message); }
        }
    }
}
