/*
 * Shows the details of the installed license key and the stored user credentials on a wizard page,
 * and turns the change, download, e-mail and remove buttons on or off from that state. On
 * activation it loads the key into the text box and starts an asynchronous refresh. The refresh
 * checks the key with the license manager, builds localized detail text, and records validity and
 * remaining days in two fields that UpdateButtons reads afterwards. Credentials are always read
 * fresh from the settings keys UserName, Email and Password. The backup handler serializes the key
 * and credentials to indented JSON and writes it to a file the user picks, and removal clears the
 * license after the user confirms.
 */
using System.ComponentModel;
using System;
using System.Threading.Tasks;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// License utility wizard page: the installed license summary and credential management
/// (change / download / e-mail / remove).
/// </summary>
public partial class LicenseUtilityCredentialsView : WizardPageBase
{
    /// <summary>
    /// Progress identifier passed to Open, Increment and Close so that all three act on the same
    /// progress entry.
    /// </summary>
    private const string FortschrittZugangsdaten = "LizenzWerkzeugZugangsdaten";

    /// <summary>
    /// Set only by RefreshAsync when the server reports a valid, non-expired license, and reset at
    /// the start of every refresh.
    /// </summary>
    private bool _isLicenseKeyValid;
    /// <summary>
    /// Remaining days from the last accepted check, or null. The download button needs more than 1,
    /// so a license with exactly 1 day left keeps it disabled.
    /// </summary>
    private int? _remainingDays;

    public LicenseUtilityCredentialsView()
    {
        InitializeComponent();
    }

    public override void OnPageActivated()
    {
        // The key must be in the text box before the refresh starts, because RefreshAsync reads
        // KeyBox.Text. The refresh task is not awaited.
        KeyBox.Text = LicenseManager?.GetLicenseKey() ?? "";
        _ = RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        // Resetting first means the early-return path and a failed check both leave the buttons in
        // the invalid-key state.
        _isLicenseKeyValid = false;
        _remainingDays = null;

        var serial = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text);
        // A key that fails the local format check is never sent to the server. The details then
        // show only the user section.
        if (serial is null || !LicenseHelper.IsSerialNumberValid(serial))
        {
            Details.Update(null, UserDetailsText(out var uValid0), false, uValid0);
            UpdateButtons();
            return;
        }

        string? licenseText = null;
        try
        {
            // Without a license manager the response is null, so the hint text is shown.
            var response = LicenseManager is not null
                ? await LicenseManager.CheckLicenseKeyV7Async(serial)
                : null;
            // A null IsValid counts as invalid, just like false.
            if (response?.LicenseInfo is not null && response.Error != "LicenseInvalid" &&
                response.LicenseInfo.IsValid == true)
            {
                var info = response.LicenseInfo;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine(L("Licc_LicenseCreatedAt", AsDate(info.CreatedAt)));
                sb.AppendLine(L("Licc_SerialNumber", info.Serial));
                sb.AppendLine(L("Licc_NumberOfDays", info.ValidDays));
                sb.AppendLine(L("Licc_LicenseRegisteredAt", AsDate(info.InstalledAt)));
                // An expired license still shows its details and records its remaining days. It
                // leaves _isLicenseKeyValid false, so the download button stays disabled.
                if (info.HasExpired == true)
                {
                    sb.AppendLine(L("Licc_RemainingDaysExpired", info.RemainingDays));
                    sb.AppendLine(L("Licc_ActivationRestoreNotPossible"));
                }
                else
                {
                    sb.AppendLine(L("Licc_RemainingDays", info.RemainingDays));
                    sb.AppendLine(L("Licc_RestoreActivationPossible"));
                    _isLicenseKeyValid = true;
                }
                _remainingDays = info.RemainingDays;
                licenseText = sb.ToString();
            }
            else
                licenseText = L("Licc_EnterValidLicenseKeyHint");
        }
        catch (Exception ex)
        {
            // If the check throws, licenseText stays null, so the details show no license section.
            System.Diagnostics.Trace.WriteLine($"LicenseUtilityCredentialsView.RefreshAsync failed: {ex.Message}", "Error");
        }

        // Runs after the try block, so the details and buttons update on success, rejection and
        // failure alike.
        Details.Update(licenseText, UserDetailsText(out var userValid), _isLicenseKeyValid, userValid);
        UpdateButtons();
    }

    /// <summary>
    /// valid is computed before the early return, so the caller gets it even when the text is null.
    /// Text is omitted only when both user name and e-mail are empty. A stored password alone
    /// produces no text.
    /// </summary>
    private string? UserDetailsText(out bool valid)
    {
        var userName = Settings?.Get<string>("UserName", "") ?? "";
        var email = Settings?.Get<string>("Email", "") ?? "";
        var password = Settings?.Get<string>("Password", "") ?? "";
        valid = LicenseUtilityRules.IsUserNameValid(userName) && LicenseUtilityRules.IsEmailValid(email) &&
                LicenseUtilityRules.IsPasswordValid(password);

        if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(email))
            return null;

        var sb = new System.Text.StringBuilder();
        sb.AppendLine(L("Licc_UserNickname", userName));
        sb.AppendLine(L("Licc_UserEmail", email));
        sb.AppendLine(valid ? L("Licc_ValidUser") : L("Licc_NewUserNotRegistered"));
        return sb.ToString();
    }

    /// <summary>
    /// Example: online, key accepted, 2 days remaining and all three credentials valid enables
    /// download. With 1 day remaining it stays disabled.
    /// </summary>
    private void UpdateButtons()
    {
        var online = !IsOfflineModeActive;
        var serial = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text);
        var userName = Settings?.Get<string>("UserName", "") ?? "";
        var email = Settings?.Get<string>("Email", "") ?? "";
        var password = Settings?.Get<string>("Password", "") ?? "";

        // Changing credentials needs only a non-empty trimmed key, not a validated one.
        this.FindControl<Button>("ChangeButton")!.IsEnabled = online && serial is not null;
        this.FindControl<Button>("DownloadButton")!.IsEnabled = online
                                                               && _isLicenseKeyValid
                                                               && serial is not null
                                                               && LicenseHelper.GetLicenseSerialNumber(serial!) is not null
                                                               && _remainingDays is > 1
                                                               && LicenseUtilityRules.IsUserNameValid(userName)
                                                               && LicenseUtilityRules.IsEmailValid(email)
                                                               && LicenseUtilityRules.IsPasswordValid(password);
        this.FindControl<Button>("EmailButton")!.IsEnabled = online;
        // Remove does not depend on online mode. It is enabled whenever a valid license or any
        // stored credential exists.
        this.FindControl<Button>("RemoveButton")!.IsEnabled = (LicenseManager?.HasValidLicense == true) ||
                                                               !string.IsNullOrEmpty(userName) ||
                                                               !string.IsNullOrEmpty(email) ||
                                                               !string.IsNullOrEmpty(password);
    }

    private void OnChangeCredentialsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        NavigateTo?.Invoke("Password");

    private void OnEmailCredentialsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        NavigateTo?.Invoke("EmailCredentials");

    private async void OnSaveBackupClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top is null)
            return;

        string json;
        try
        {
            // The finally block closes this progress entry whether serialization succeeds or
            // throws.
            Progress.Open(L("Licc_ProgressProcessingRequest"), 0, 2, 1, FortschrittZugangsdaten);
            var data = new
            {
                Key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text) ?? "",
                UserName = Settings?.Get<string>("UserName", "") ?? "",
                Email = Settings?.Get<string>("Email", "") ?? "",
                Password = Settings?.Get<string>("Password", "") ?? ""
            };
            json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
            Progress.Increment(FortschrittZugangsdaten);
            await Task.Delay(500);
        }
        catch (Exception ex)
        {
            var window = OwnerWindow;
            if (window is not null)
                await MessageBox.ShowAsync(window, L("Licc_AnErrorOccuredDetail", ex.Message),
                    L("Licc_ErrorTitle"), MessageBoxIcon.Error);
            return;
        }
        finally
        {
            Progress.Close(FortschrittZugangsdaten);
        }

        // The picker opens only after the progress entry is closed. The suggested name starts with
        // the current local date in yyyy-MM-dd form.
        IStorageFile? file = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L("Licc_SaveCredentialsTitle"),
            DefaultExtension = "json",
            SuggestedFileName = $"{System.DateTime.Now:yyyy-MM-dd}_DorsaTia_Credentials.json",
            FileTypeChoices =
            [
                new FilePickerFileType(L("Licc_CredentialsFileType")) { Patterns = ["*.json"] }
            ]
        });

        // A cancelled dialog returns null, so nothing is written and no message appears.
        if (file is null)
            return;

        try
        {
            // The writer is disposed before the stream, which flushes the text before the file
            // closes. The success message appears only after both are disposed.
            await using (var stream = await file.OpenWriteAsync())
            await using (var sw = new System.IO.StreamWriter(stream))
            {
                await sw.WriteAsync(json);
            }

            var window = OwnerWindow;
            if (window is not null)
                await MessageBox.ShowAsync(window, L("Licc_SaveCredentialsSuccessHint"),
                    L("Licc_SuccessTitle"), MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            var window = OwnerWindow;
            if (window is not null)
                await MessageBox.ShowAsync(window, L("Licc_AnErrorOccuredDetail", ex.Message),
                    L("Licc_ErrorTitle"), MessageBoxIcon.Error);
        }
    }

    private async void OnRemoveClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Without an owner window no confirmation can be shown, so nothing is removed.
        var window = OwnerWindow;
        if (window is null)
            return;
        if (!await MessageBox.ConfirmAsync(window, L("Licc_SureDeleteLicenseData"),
                L("Licc_RemoveLicenseDataTitle"), MessageBoxIcon.Warning))
            return;

        // After clearing, the key box is empty and the trimmed key is null, so UpdateButtons
        // disables download even though _isLicenseKeyValid is not reset here.
        LicenseManager?.ClearLicense();
        KeyBox.Text = "";
        Details.Clear();
        UpdateButtons();
    }

    /// <summary>
    /// Returns a parsed DateTime so the localized format can render it as a date. A null or
    /// unparseable value is passed on unchanged.
    /// </summary>
    private static object AsDate(string? value) =>
        System.DateTime.TryParse(value, out var date) ? date : value;
}
