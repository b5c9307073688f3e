/*
 * Drives the wizard page that restores or activates a license from a license key plus user name,
 * email and password. When the page is shown, it fills the boxes from the stored key, or the
 * interim key, and from the settings. Edits then rebuild a details panel and the Activate button's
 * state, through RefreshLicenseDetailsAsync for the key and RefreshUserDetails for the user
 * fields. RefreshLicenseDetailsAsync asks the license server for the registration date. Activation
 * hashes the password, calls RestoreLicenseAsync, and on success saves the user data to the
 * settings.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using DorsaTia.App.Helpers;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// Seite „Aktivieren mit Lizenzdatei“: Lizenzschlüssel + Benutzer → <see cref="LicenseManager.RestoreLicenseAsync"/>.
/// </summary>
public partial class LicenseUtilityActivateView : WizardPageBase
{
    /// <summary>
    /// Progress id passed to every Progress call, so Open, Increment, SetText and Close all act on
    /// the same dialog.
    /// </summary>
    private const string FortschrittAktivieren = "LizenzWerkzeugAktivieren";
    /// <summary>
    /// Set only by RefreshLicenseDetailsAsync and read by RefreshUserDetails and
    /// UpdateActivateButton, so changes to the user fields reuse the last key check without
    /// querying the server again.
    /// </summary>
    private bool _isActivateSupported;

    /// <summary>
    /// True while the code fills the boxes itself, so the TextChanged handlers skip their
    /// refreshes; one explicit refresh follows each fill.
    /// </summary>
    private bool _loading;

    public LicenseUtilityActivateView()
    {
        InitializeComponent();

        // Live-Anzeige: Schlüssel änderbar → Details frisch berechnen; Benutzerfelder gegen Validierung prüfen.
        KeyBox.TextChanged += (_, _) => { if (!_loading) _ = RefreshLicenseDetailsAsync(); };
        // Changes to the user fields only rebuild the user part, with no server call.
        UserBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
        EmailBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
        PwdBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
    }

    public override void OnPageActivated()
    {
        _loading = true;
        // A stored license key wins; the interim key is used only when GetLicenseKey returns null
        // or empty.
        var key = LicenseManager?.GetLicenseKey() ?? "";
        if (string.IsNullOrEmpty(key))
            key = LicenseManager?.InterimsLicenseKey ?? "";
        KeyBox.Text = key;
        UserBox.Text = Settings?.Get("UserName", "") ?? "";
        EmailBox.Text = Settings?.Get("Email", "") ?? "";
        PwdBox.Text = Settings?.Get("Password", "") ?? "";
        _loading = false;

        // Importing is turned off in offline mode.
        ImportButton.IsEnabled = !IsOfflineModeActive;

        // Needed because the TextChanged events were suppressed during the fill; it runs without
        // being awaited.
        _ = RefreshLicenseDetailsAsync();
    }

    public override void OnPageDeactivated()
    {
        // User name and email are saved trimmed but the password is saved as typed, the same way
        // the validation reads them.
        Settings?.Set("UserName", (UserBox.Text ?? "").Trim());
        Settings?.Set("Email", (EmailBox.Text ?? "").Trim());
        Settings?.Set("Password", PwdBox.Text ?? "");
        Settings?.Save();
    }

    private async Task RefreshLicenseDetailsAsync()
    {
        // Cleared first, so an invalid key, or an early return, leaves activation disabled.
        _isActivateSupported = false;

        var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text);
        // A null result from TrimLicenseKey gets the "enter a key" hint, while a key that fails
        // the serial check gets the other hint.
        if (key == null || !LicenseHelper.IsSerialNumberValid(key))
        {
            var hint = key == null
                ? L("Licc_EnterValidLicenseKey")
                : L("Licc_EnterValidLicenseKeyHint");
            Details.Update(hint, UserDetailsText(out var uvBad), false, uvBad);
            UpdateActivateButton();
            return;
        }

        var serial = LicenseHelper.GetLicenseSerialNumber(key);
        // A key without a validity period counts as 0 days, so no remaining days can be computed
        // from it.
        var validDays = LicenseHelper.GetLicenseValidDays(key) ?? 0;
        DateTime? createDate = LicenseHelper.GetLicenseCreateDate(key);
        DateTime? registrationDate = await GetRegistrationDateAsync(key);

        int? remainingDays = null;
        // Example: registered 10 days before today with 30 valid days gives 20; if the expiry
        // falls later today, the cast truncates the fraction to 0.
        if (registrationDate is { } reg && reg.AddDays(validDays) > DateTime.Today)
            remainingDays = (int)(reg.AddDays(validDays) - DateTime.Today).TotalDays;

        _isActivateSupported = remainingDays is > 0 && registrationDate is { } regDate && regDate.AddDays(validDays) > DateTime.Today;

        var text = new System.Text.StringBuilder();
        var activateSupported = false;
        if (_isActivateSupported)
        {
            if (createDate != null)
                text.AppendLine(L("Licc_LicenseCreatedAt", createDate));
            text.AppendLine(L("Licc_SerialNumber", serial));
            text.AppendLine(L("Licc_LicenseRegisteredAt", registrationDate));
            text.AppendLine(L("Licc_RemainingDays", remainingDays));
            text.AppendLine(L("Licc_ActivationOrRestorePossible"));
            activateSupported = true;
        }
        else if (registrationDate != null)
        {
            text.AppendLine(L("Licc_SerialNumber", serial));
            if (createDate != null)
                text.AppendLine(L("Licc_LicenseCreatedAt", createDate));
            text.AppendLine(L("Licc_RemainingDays", remainingDays ?? 0));
            text.AppendLine(remainingDays is > 0
                ? L("Licc_LicenseRegisteredAt", registrationDate)
                : L("Licc_LicenseRegisteredAtExpired", registrationDate));
            activateSupported = remainingDays is > 0;
        }
        else
        {
            text.AppendLine(L("Licc_SerialNumber", serial));
            if (createDate != null)
                text.AppendLine(L("Licc_LicenseCreatedAt", createDate));
            // Never registered: when the creation date is known, the panel shows the creation date
            // plus 90 days with this message.
            if (createDate != null)
                text.AppendLine(L("Licc_InitialRegistrationValidBefore", createDate.Value.AddDays(90)));
            text.AppendLine(L("Licc_RegistrationDeadlineExpired"));
        }

        Details.Update(text.ToString(), UserDetailsText(out var uv), activateSupported, uv);
        UpdateActivateButton();
    }

    private void RefreshUserDetails()
    {
        // The Activate state from the last key check is kept only while that check left some
        // license text in the panel.
        Details.Update(Details.LicenseText, UserDetailsText(out var uv), !string.IsNullOrEmpty(Details.LicenseText) && _isActivateSupported, uv);
        UpdateActivateButton();
    }

    /// <summary>
    /// Zusatztext zu Benutzer/E-Mail samt Gültigkeitshinweis; null, wenn weder Benutzer noch E-Mail eingegeben sind.
    /// </summary>
    private string? UserDetailsText(out bool valid)
    {
        var user = (UserBox.Text ?? "").Trim();
        var email = (EmailBox.Text ?? "").Trim();
        var pwd = PwdBox.Text ?? "";
        valid = LicenseUtilityRules.IsUserNameValid(user) && LicenseUtilityRules.IsEmailValid(email)
            && LicenseUtilityRules.IsPasswordValid(pwd);

        // valid is already set, so callers get the validation result even when no text is
        // returned.
        if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(email))
            return null;           // nichts sagen, wenn keine Eingaben vorhanden

        var sb = new System.Text.StringBuilder();
        sb.AppendLine(L("Licc_UserNickname", user));
        sb.AppendLine(L("Licc_UserEmail", email));
        sb.AppendLine(valid ? L("Licc_ValidUser") : L("Licc_NewUserNotRegistered"));
        return sb.ToString();
    }

    /// <summary>
    /// Fragt das Registrierungsdatum der Lizenz über <see cref="LicenseManager.CheckLicenseKeyV7Async"/> ab.
    /// Null, wenn die Lizenz noch nie eingetragen wurde bzw. die Abfrage scheitert (offline o.Ä.).
    /// </summary>
    private async Task<DateTime?> GetRegistrationDateAsync(string licenseKey)
    {
        if (LicenseManager == null)
            return null;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, since the caller goes on to update
            // the controls.
            var lic = await LicenseManager.CheckLicenseKeyV7Async(licenseKey).ConfigureAwait(true);
            // Needs a response without error and an InstalledAt string that DateTime.TryParse
            // accepts in the current culture; otherwise the method returns null.
            if (lic is { HasError: false } && lic.LicenseInfo is { InstalledAt: { } text }
                && DateTime.TryParse(text, out var installedAt))
                return installedAt;
        }
        catch (Exception ex)
        {
            // Failures are only traced; returning null makes the page treat the license as never
            // registered.
            System.Diagnostics.Trace.WriteLine($"LicenseUtilityActivateView.GetRegistrationDateAsync failed: {ex.Message}", "Warning");
        }
        return null;
    }

    private void UpdateActivateButton()
    {
        var user = (UserBox.Text ?? "").Trim();
        var email = (EmailBox.Text ?? "").Trim();
        var pwd = PwdBox.Text ?? "";
        // Same trimming and checks as UserDetailsText, so the button and the validity text agree.
        var uv = LicenseUtilityRules.IsUserNameValid(user) && LicenseUtilityRules.IsEmailValid(email)
            && LicenseUtilityRules.IsPasswordValid(pwd);
        // Both the key check and all three user fields must pass.
        ActivateButton.IsEnabled = _isActivateSupported && uv;
    }

    private async void OnImportClick(object sender, RoutedEventArgs e) => await ImportAsync();

    /// <summary>
    /// Both buttons run the same import, which can supply a key, credentials or both.
    /// </summary>
    private async void OnLoadCredentialsClick(object sender, RoutedEventArgs e) => await ImportAsync();

    private async Task ImportAsync()
    {
        var imported = await LicenseUtilityCommon.ImportLicenseOrCredentialsAsync(this);
        if (imported == null)
            return;
        // An import with neither a key nor a user name counts as an invalid file; other imports
        // overwrite only the fields they supply.
        if (imported.LicenseKey == null && string.IsNullOrEmpty(imported.UserName))
        {
            var owner = OwnerWindow;
            if (owner != null)
                await Helpers.MessageBox.ShowAsync(owner, L("Licc_SelectValidLicenseFile"), L("Licc_ErrorTitle"), Helpers.MessageBoxIcon.Error);
            return;
        }

        _loading = true;
        if (imported.LicenseKey != null) KeyBox.Text = imported.LicenseKey;
        if (!string.IsNullOrEmpty(imported.UserName)) UserBox.Text = imported.UserName;
        if (!string.IsNullOrEmpty(imported.Email)) EmailBox.Text = imported.Email;
        if (!string.IsNullOrEmpty(imported.Password)) PwdBox.Text = imported.Password;
        _loading = false;

        await RefreshLicenseDetailsAsync();
    }

    private async void OnActivateClick(object sender, RoutedEventArgs e)
    {
        // Without a license manager or an owner window for the message boxes, the click does
        // nothing.
        if (LicenseManager == null || OwnerWindow is not { } owner)
            return;

        var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text);
        var user = (UserBox.Text ?? "").Trim();
        var email = (EmailBox.Text ?? "").Trim();
        var pwd = PwdBox.Text ?? "";

        if (key == null)
            return;

        try
        {
            Progress.Open(L("Licc_ProgressRestoreLicense"), 0, 3, 1, FortschrittAktivieren);
            await Task.Delay(1000);
            Progress.Increment(FortschrittAktivieren);
            Progress.SetText(L("Licc_ProgressRegisterLicense"), FortschrittAktivieren);
            // Only the SHA-1 hash of the password goes to RestoreLicenseAsync; both the plain
            // password and the hash are saved later.
            var sha = LicenseHelper.GetSha1(pwd);

            // The language code is fixed to German here, whatever the UI language is.
            var lic = await LicenseManager.RestoreLicenseAsync(key, user, email, sha, "de-DE").ConfigureAwait(true);
            await Task.Delay(500);
            // The progress dialog is closed before any message box is shown.
            Progress.Close(FortschrittAktivieren);

            if (lic == null)
            {
                await Helpers.MessageBox.ShowAsync(owner, L("Licc_TheCloudServicesNotAvailable"), L("Licc_ErrorTitle"), Helpers.MessageBoxIcon.Error);
                return;
            }
            // A response with an error, a missing LicenseInfo or zero remaining days all count as
            // failure.
            if (lic.HasError || lic.LicenseInfo?.RemainingDays is not > 0)
            {
                await Helpers.MessageBox.ShowAsync(owner, L("Licc_RegisterLicenseFailedDetail", lic.Error ?? ""), L("Licc_ErrorTitle"), Helpers.MessageBoxIcon.Error);
                return;
            }

            // Benutzerdaten zwischenspeichern.
            Settings?.Set("UserName", user);
            Settings?.Set("Email", email);
            Settings?.Set("Password", pwd);
            Settings?.Set("PasswordSha1", sha);
            Settings?.Save();

            // From now on, OnPageActivated takes the key only from GetLicenseKey.
            LicenseManager.InterimsLicenseKey = null;
            // The details panel is refreshed, showing the new registration, before the success
            // message appears.
            await RefreshLicenseDetailsAsync();
            await Helpers.MessageBox.ShowAsync(owner, L("Licc_RestoreLicenseSuccessDays", lic.LicenseInfo.RemainingDays), L("Licc_SuccessTitle"), Helpers.MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Progress.Close(FortschrittAktivieren);
            await Helpers.MessageBox.ShowAsync(owner, L("Licc_AnErrorOccuredDetail", ex.Message), L("Licc_ErrorTitle"), Helpers.MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on every path, including the early returns after a failed response.
            Progress.Close(FortschrittAktivieren);
        }
    }
}
