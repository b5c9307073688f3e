/*
 * Drives a wizard page with four email-based license actions, chosen from a combo box whose item
 * tags map to the Action enum. Page activation and every selection or text change go through
 * ApplyVisibility and UpdateButtonsEnabled. Together these show only the current action's fields
 * and enable its button when online and the input passes the rule checks. Editing a key starts
 * RefreshDetailsAsync, which queries the license service, fills a details panel and sets the two
 * validity flags the email-change button depends on. Each button handler calls one service method
 * and passes the response to ReportAsync, which shows a message box and closes the wizard on
 * success.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using DorsaTia.App.Helpers;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// License-by-email utility page: sends credential mail (by key or by email),
/// resets the user's password by email, or modifies the registered email
/// address after a server-side validation of the license key.
/// </summary>
public partial class LicenseUtilityEmailCredentialsView : WizardPageBase
{
    /// <summary>
    /// OnActionChanged maps combo item tags to these values by string, and any unknown or missing
    /// tag falls back to ResetPwd.
    /// </summary>
    private enum Action
    {
        ResetPwd,
        ByLicense,
        ByEmail,
        ResetEmail
    }

    /// <summary>
    /// Defaults to ResetPwd, the same fallback OnActionChanged uses for an unmatched tag.
    /// </summary>
    private Action _current = Action.ResetPwd;
    /// <summary>
    /// While true, every TextChanged handler returns at once, so programmatic Text assignments
    /// neither start refreshes nor trigger the email mirroring.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set only by RefreshDetailsAsync: true when the last queried key is registered and not
    /// expired. It is cleared at the start of every refresh, and both the ByLicense and ResetEmail
    /// refreshes write this same field.
    /// </summary>
    private bool _isLicenseKeyValid;
    /// <summary>
    /// True when the last refresh response carried user info.
    /// </summary>
    private bool _isUserDataValid;

    public LicenseUtilityEmailCredentialsView()
    {
        InitializeComponent();
    }

    public override string? PreviousPageName => "Credentials";

    public override void OnPageActivated()
    {
        // The fields are filled from the stored key and the Email setting under the loading guard,
        // so none of the change handlers fires. One refresh follows at the end, and it always
        // targets the ByLicense details panel.
        _loading = true;
        // A selection kept from an earlier activation stays in place; only an empty selection is
        // reset to the first item.
        if (ActionBox.SelectedIndex < 0)
            ActionBox.SelectedIndex = 0;

        var licenseKey = LicenseManager?.GetLicenseKey() ?? "";
        var email = Settings?.Get<string>("Email", "") ?? "";
        ByLicenseKey.Text = licenseKey;
        ByEmailEmail.Text = email;
        ResetPwdEmail.Text = email;
        ForgotKey.Text = licenseKey;
        ForgotAltEmail.Text = "";
        _loading = false;

        ApplyVisibility();
        // The task is discarded: the refresh runs unawaited and handles its own failures.
        _ = RefreshDetailsAsync(licenseKey, false);
    }

    private void OnActionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A missing item or a non-string tag yields "ResetPwd".
        var tag = (ActionBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "ResetPwd";
        _current = tag switch
        {
            "ByLicense" => Action.ByLicense,
            "ByEmail" => Action.ByEmail,
            "ResetEmail" => Action.ResetEmail,
            _ => Action.ResetPwd
        };
        ApplyVisibility();
        // Only the two actions with a details panel refresh; the ResetEmail refresh reads
        // ForgotKey and fills ForgotDetails.
        if (_current == Action.ByLicense)
            _ = RefreshDetailsAsync(ByLicenseKey.Text ?? "", false);
        else if (_current == Action.ResetEmail)
            _ = RefreshDetailsAsync(ForgotKey.Text ?? "", true);
    }

    private void ApplyVisibility()
    {
        // The key box serves both ByLicense and ResetPwd, because the password reset is requested
        // by license key, not by the ResetPwd email field.
        var showKey = _current == Action.ByLicense || _current == Action.ResetPwd;
        this.FindControl<TextBlock>("ByLicKeyLabel")!.IsVisible = showKey;
        ByLicenseKey.IsVisible = showKey;
        this.FindControl<LicenseUtilityDetailsView>("ByLicenseDetails")!.IsVisible = _current == Action.ByLicense;
        this.FindControl<Button>("ByLicenseSendButton")!.IsVisible = _current == Action.ByLicense;
        this.FindControl<TextBlock>("ByEmailEmailLabel")!.IsVisible = _current == Action.ByEmail;
        ByEmailEmail.IsVisible = _current == Action.ByEmail;
        this.FindControl<Button>("ByEmailSendButton")!.IsVisible = _current == Action.ByEmail;
        this.FindControl<TextBlock>("ResetPwdEmailLabel")!.IsVisible = _current == Action.ResetPwd;
        ResetPwdEmail.IsVisible = _current == Action.ResetPwd;
        this.FindControl<Button>("ResetPwdButton")!.IsVisible = _current == Action.ResetPwd;
        this.FindControl<TextBlock>("ForgotKeyLabel")!.IsVisible = _current == Action.ResetEmail;
        ForgotKey.IsVisible = _current == Action.ResetEmail;
        this.FindControl<TextBlock>("ForgotAltEmailLabel")!.IsVisible = _current == Action.ResetEmail;
        ForgotAltEmail.IsVisible = _current == Action.ResetEmail;
        this.FindControl<LicenseUtilityDetailsView>("ForgotDetails")!.IsVisible = _current == Action.ResetEmail;
        this.FindControl<Button>("ForgotModifyButton")!.IsVisible = _current == Action.ResetEmail;
        UpdateButtonsEnabled();
    }

    private void OnByLicenseKeyChanged(object? sender, TextChangedEventArgs e)
    {
        if (_loading) return;
        UpdateButtonsEnabled();
        _ = RefreshDetailsAsync(ByLicenseKey.Text ?? "", false);
    }

    private void OnForgotKeyChanged(object? sender, TextChangedEventArgs e)
    {
        if (_loading) return;
        UpdateButtonsEnabled();
        _ = RefreshDetailsAsync(ForgotKey.Text ?? "", true);
    }

    // The byEmail and resetPwd fields share one email — they mirror each other
    private void OnEmailChanged(object? sender, TextChangedEventArgs e)
    {
        if (_loading) return;
        // The guard is raised before writing the other box, so that write's own TextChanged
        // returns early instead of echoing back.
        _loading = true;
        var t = (sender as TextBox)?.Text ?? "";
        if (!ReferenceEquals(sender, ByEmailEmail)) ByEmailEmail.Text = t;
        if (!ReferenceEquals(sender, ResetPwdEmail)) ResetPwdEmail.Text = t;
        _loading = false;
        UpdateButtonsEnabled();
    }

    private void OnAltEmailChanged(object? sender, TextChangedEventArgs e)
    {
        if (_loading) return;
        UpdateButtonsEnabled();
    }

    private void UpdateButtonsEnabled()
    {
        // Offline mode disables all four buttons regardless of input.
        var online = !IsOfflineModeActive;

        // TrimLicenseKey may return null, which disables both key-based buttons; this one
        // ByLicenseKey value gates both ByLicenseSend and ResetPwd.
        var byLicenseKey = LicenseUtilityRules.TrimLicenseKey(ByLicenseKey.Text);
        this.FindControl<Button>("ByLicenseSendButton")!.IsEnabled =
            online && byLicenseKey != null && LicenseHelper.IsSerialNumberValid(byLicenseKey);

        this.FindControl<Button>("ByEmailSendButton")!.IsEnabled =
            online && LicenseUtilityRules.IsEmailValid((ByEmailEmail.Text ?? "").Trim());

        this.FindControl<Button>("ResetPwdButton")!.IsEnabled =
            online && byLicenseKey != null && LicenseHelper.IsSerialNumberValid(byLicenseKey);

        var forgotKey = LicenseUtilityRules.TrimLicenseKey(ForgotKey.Text);
        // Besides the key and the alternative email, this button needs the validity flags from the
        // last refresh, so it stays disabled until a refresh has confirmed the key.
        this.FindControl<Button>("ForgotModifyButton")!.IsEnabled = online &&
            LicenseUtilityRules.CanResetEmailAddress(forgotKey != null && LicenseHelper.IsSerialNumberValid(forgotKey),
                (ForgotAltEmail.Text ?? "").Trim(), _isLicenseKeyValid, _isUserDataValid);
    }

    private async Task RefreshDetailsAsync(string licenseKey, bool isForgotVariant)
    {
        var details = isForgotVariant
            ? this.FindControl<LicenseUtilityDetailsView>("ForgotDetails")
            : this.FindControl<LicenseUtilityDetailsView>("ByLicenseDetails");

        // The flags are cleared and the buttons recomputed before any await, so results for an
        // earlier key cannot keep the modify button enabled while the new query runs.
        _isLicenseKeyValid = false;
        _isUserDataValid = false;
        UpdateButtonsEnabled();

        var key = LicenseUtilityRules.TrimLicenseKey(licenseKey);
        // A null or malformed key, or a missing LicenseManager, only clears the panel; the buttons
        // were already recomputed above, so this return needs no finally.
        if (key == null || !LicenseHelper.IsSerialNumberValid(key) || LicenseManager == null)
        {
            details!.Clear();
            return;
        }

        try
        {
            var response = await LicenseManager.CheckLicenseKeyV7Async(key);
            // A null response is treated as the cloud service being unavailable.
            if (response == null)
            {
                if (OwnerWindow is { } window)
                    await global::DorsaTia.App.Helpers.MessageBox.ShowAsync(window, L("Licc_TheCloudServicesNotAvailable"), L("Licc_ErrorTitle"), MessageBoxIcon.Error);
                details!.Clear();
                return;
            }

            // Any of these three markers shows the not-registered text and leaves both flags
            // false.
            if (response.LicenseInfo == null || response.Error == "LicenseInvalid" || response.InfoText == "LicenseNotRegistered")
            {
                details!.Update(L("Licc_ValidKeyNotRegistered"), null, false, false);
                return;
            }

            var info = response.LicenseInfo;
            var licInfo = new StringBuilder();
            licInfo.AppendLine(L("Licc_LicenseCreatedAt", AsDate(info.CreatedAt)));
            licInfo.AppendLine(L("Licc_SerialNumber", info.Serial!));
            licInfo.AppendLine(L("Licc_NumberOfDays", info.ValidDays!));
            licInfo.AppendLine(L("Licc_LicenseRegisteredAt", AsDate(info.InstalledAt)));
            // Only an explicit true counts as expired; a null or false HasExpired takes the
            // restorable branch and sets _isLicenseKeyValid.
            if (info.HasExpired == true)
            {
                licInfo.AppendLine(L("Licc_RemainingDaysExpired", info.RemainingDays!));
                licInfo.AppendLine(L("Licc_ActivationRestoreNotPossible"));
            }
            else
            {
                licInfo.AppendLine(L("Licc_RemainingDays", info.RemainingDays!));
                licInfo.AppendLine(L("Licc_RestoreActivationPossible"));
                _isLicenseKeyValid = true;
            }

            string? userInfo = null;
            if (response.UserInfo != null)
            {
                var user = response.UserInfo;
                var sb = new StringBuilder();
                sb.AppendLine(L("Licc_UserName", user.Name!));
                sb.AppendLine(L("Licc_UserEmail", user.Email!));
                sb.AppendLine(L("Licc_UserCreatedAt", AsDate(user.CreatedAt)));
                userInfo = sb.ToString();
                _isUserDataValid = true;
            }

            details!.Update(licInfo.ToString(), userInfo, _isLicenseKeyValid, _isUserDataValid);
        }
        catch (Exception ex)
        {
            // Failures are only traced and the panel cleared; the finally then sets the buttons
            // from whichever flags were set before the exception.
            System.Diagnostics.Trace.WriteLine("LicenseUtilityEmailCredentialsView.RefreshDetailsAsync failed: " + ex.Message, "Error");
            details!.Clear();
        }
        finally
        {
            // This runs on every path inside the try, including both early returns.
            UpdateButtonsEnabled();
        }
    }

    /// <summary>
    /// As an async void handler nothing awaits it, so every failure is caught and shown here.
    /// </summary>
    private async void OnSendByLicenseClick(object? sender, RoutedEventArgs e)
    {
        if (LicenseManager == null)
            return;
        var key = LicenseUtilityRules.TrimLicenseKey(ByLicenseKey.Text);
        if (key == null)
            return;
        try
        {
            // This sends an empty email with the trimmed key; the ByEmail handler sends the
            // reverse, an email with a null key. All four requests pass the fixed culture "de-DE".
            var resp = await LicenseManager.SendLicenseCredentialsByEmailAsync("", key, "de-DE");
            await ReportAsync(resp, L("Licc_EmailCredentialsSuccess"));
        }
        catch (Exception ex)
        {
            await ErrorAsync(L("Licc_AnErrorOccuredDetail", ex.Message));
        }
    }

    private async void OnSendByEmailClick(object? sender, RoutedEventArgs e)
    {
        if (LicenseManager == null)
            return;
        var email = (ByEmailEmail.Text ?? "").Trim();
        // The email is checked again here, independent of the button's enabled state.
        if (!LicenseUtilityRules.IsEmailValid(email))
            return;
        try
        {
            var resp = await LicenseManager.SendLicenseCredentialsByEmailAsync(email, null, "de-DE");
            await ReportAsync(resp, L("Licc_EmailCredentialsSuccess"));
        }
        catch (Exception ex)
        {
            await ErrorAsync(L("Licc_AnErrorOccuredDetail", ex.Message));
        }
    }

    private async void OnResetPwdClick(object? sender, RoutedEventArgs e)
    {
        if (LicenseManager == null)
            return;
        var key = LicenseUtilityRules.TrimLicenseKey(ByLicenseKey.Text);
        if (key == null)
            return;
        try
        {
            // Only the license key is sent; the ResetPwd email box is not read.
            var resp = await LicenseManager.SendPasswordResetByEmailAsync(key, "de-DE");
            await ReportAsync(resp, L("Licc_ResetPasswordLinkSent"));
        }
        catch (Exception ex)
        {
            await ErrorAsync(L("Licc_AnErrorOccuredDetail", ex.Message));
        }
    }

    private async void OnResetEmailClick(object? sender, RoutedEventArgs e)
    {
        if (LicenseManager == null)
            return;
        var key = LicenseUtilityRules.TrimLicenseKey(ForgotKey.Text);
        var email = (ForgotAltEmail.Text ?? "").Trim();
        // The key and the alternative email are checked again, but the validity flags from the
        // refresh are not consulted.
        if (key == null || !LicenseUtilityRules.IsEmailValid(email))
            return;
        try
        {
            var resp = await LicenseManager.SendEmailResetByEmailAsync(key, email, "de-DE");
            await ReportAsync(resp, L("Licc_ResetEmailLinkSent"));
        }
        catch (Exception ex)
        {
            await ErrorAsync(L("Licc_AnErrorOccuredDetail", ex.Message));
        }
    }

    private async Task ReportAsync(CredentialsResponse? resp, string successMessage)
    {
        var window = OwnerWindow;
        // With no owner window nothing is shown and the wizard stays open, even when the request
        // succeeded.
        if (window == null)
            return;

        if (resp == null)
        {
            await global::DorsaTia.App.Helpers.MessageBox.ShowAsync(window, L("Licc_TheCloudServicesNotAvailable"), L("Licc_ErrorTitle"), MessageBoxIcon.Error);
            return;
        }

        // Success is recognised only by the exact InfoText "Success"; HasError is not looked at on
        // this path.
        if (resp.InfoText == "Success")
        {
            await global::DorsaTia.App.Helpers.MessageBox.ShowAsync(window, successMessage, L("Licc_SuccessTitle"), MessageBoxIcon.Information);
            // The wizard closes only after the awaited success message task completes.
            CloseWizard?.Invoke();
        }
        else
        {
            // The server's text is included only when the response reports both an error and an
            // info text; otherwise a generic failure message is used.
            var msg = resp.HasError && resp.HasInfoText
                ? L("Licc_SendingCredentialsFailedDetail", resp.InfoText!)
                : L("Licc_SendingCredentialsFailed");
            await global::DorsaTia.App.Helpers.MessageBox.ShowAsync(window, msg, L("Licc_ErrorTitle"), MessageBoxIcon.Error);
        }
    }

    private Task ErrorAsync(string message)
    {
        var window = OwnerWindow;
        // A completed task stands in when no window exists, so callers can await it
        // unconditionally.
        return window == null
            ? Task.CompletedTask
            : global::DorsaTia.App.Helpers.MessageBox.ShowAsync(window, message, L("Licc_ErrorTitle"), MessageBoxIcon.Error);
    }

    /// <summary>
    /// Returns a DateTime when the text parses, otherwise the original value unchanged; for example
    /// "unknown" stays a string.
    /// </summary>
    private static object AsDate(string? value) =>
        DateTime.TryParse(value, out var d) ? d : value!;
}
