/*
 * Shows the license key and the saved account (nickname, e-mail, password) and lets the user
 * change each of the three through its own webservice call. On activation the boxes are filled
 * from Settings. License details are then fetched in the background, and each button is enabled by
 * LicenseUtilityRules comparing the edited fields against the saved values. The nickname and
 * e-mail handlers send the trimmed key, nickname and e-mail with a password SHA1; on success they
 * write the changed value to Settings and save. Settings is the shared baseline that the button
 * rules and the Details text read on every call.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// The credentials page: update the user nickname, e-mail and password, each through its own
/// action button and its own webservice.
/// </summary>
public partial class LicenseUtilityPasswordView : WizardPageBase
{
  /// <summary>
  /// Set while the boxes are filled by code so the TextChanged handlers skip UpdateButtons;
  /// otherwise each assignment would re-evaluate the buttons against boxes that are only partly
  /// filled.
  /// </summary>
  private bool _loading;

  public LicenseUtilityPasswordView()
  {
    InitializeComponent();

    // Any edit re-evaluates all three buttons, because every rule takes all three fields plus all
    // three saved values.
    UserBox.TextChanged += (_, _) => { if (!_loading) UpdateButtons(); };
    EmailBox.TextChanged += (_, _) => { if (!_loading) UpdateButtons(); };
    PwdBox.TextChanged += (_, _) => { if (!_loading) UpdateButtons(); };
  }

  public override string? PreviousPageName => "Credentials";

  /// <inheritdoc />
  public override void OnPageActivated()
  {
    _loading = true;
    // With no LicenseManager the key box is empty, and RefreshDetailsAsync then takes its no-key
    // branch.
    KeyBox.Text = LicenseManager?.GetLicenseKey() ?? "";
    UserBox.Text = SavedUserName;
    EmailBox.Text = SavedEmail;
    PwdBox.Text = SavedPassword;
    // Cleared before the UpdateButtons call below so that later edits by the user are handled
    // again.
    _loading = false;

    // Offline the nickname and e-mail are read only; only the password can be changed.
    var offline = IsOfflineModeActive;
    UserBox.IsReadOnly = offline;
    EmailBox.IsReadOnly = offline;

    // Not awaited: the Details panel fills in when the check completes, while the buttons are set
    // at once. Exceptions from the check are caught inside RefreshDetailsAsync.
    _ = RefreshDetailsAsync();
    UpdateButtons();
  }

  // The account currently on file for this key, used as the comparison baseline.
  private string? SavedUserName => Settings?.Get<string>("UserName", "") ?? "";
  private string? SavedEmail => Settings?.Get<string>("Email", "") ?? "";
  private string? SavedPassword => Settings?.Get<string>("Password", "") ?? "";

  // Re-resolves the license for the key as it now stands and shows its details.
  private async Task RefreshDetailsAsync()
  {
    var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text);
    if (key is null || !LicenseHelper.IsSerialNumberValid(key)
        || LicenseManager is null)
    {
      // Without a usable key or manager only the user part is shown, and the license side is
      // marked not valid.
      Details.Update(null, UserDetailsText(out var none), false, none);
      return;
    }

    string? licenseText = null;
    var licenseValid = false;
    try
    {
      var response = await LicenseManager.CheckLicenseKeyV7Async(key);
      var info = response?.LicenseInfo;
      // A response that carries LicenseInfo but reports the error "LicenseInvalid" is treated as
      // having no info and shows the hint.
      if (info is not null && response!.Error != "LicenseInvalid")
      {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(L("Licc_LicenseCreatedAt", AsDate(info.CreatedAt)));
        sb.AppendLine(L("Licc_SerialNumber", info.Serial));
        sb.AppendLine(L("Licc_NumberOfDays", info.ValidDays));
        sb.AppendLine(L("Licc_LicenseRegisteredAt", AsDate(info.InstalledAt)));
        // HasExpired is compared with true, so a null value falls into the not-expired branch and
        // counts the license as valid.
        if (info.HasExpired == true)
        {
          sb.AppendLine(L("Licc_RemainingDaysExpired", info.RemainingDays));
          sb.AppendLine(L("Licc_ActivationRestoreNotPossible"));
        }
        else
        {
          sb.AppendLine(L("Licc_RemainingDays", info.RemainingDays));
          sb.AppendLine(L("Licc_RestoreActivationPossible"));
          licenseValid = true;
        }
        licenseText = sb.ToString();
      }
      else
        licenseText = L("Licc_EnterValidLicenseKeyHint");
    }
    catch (Exception ex)
    {
      // After an exception licenseText stays null and licenseValid stays false, but the update
      // below still refreshes the user part.
      System.Diagnostics.Trace.WriteLine("LicenseUtilityPasswordView.RefreshDetailsAsync failed: " + ex.Message, "Error");
    }

    Details.Update(licenseText, UserDetailsText(out var valid), licenseValid, valid);
  }

  /// <summary>
  /// The "Details" line: saved nickname, e-mail and whether they are valid; null when nothing saved.
  /// </summary>
  private string? UserDetailsText(out bool valid)
  {
    var name = SavedUserName;
    var email = SavedEmail;
    var pwd = SavedPassword;
    // The out value is set before the early return, so callers get validity even when the text is
    // null.
    valid = LicenseUtilityRules.IsUserNameValid(name)
            && LicenseUtilityRules.IsEmailValid(email)
            && LicenseUtilityRules.IsPasswordValid(pwd);

    // Null only when both nickname and e-mail are empty; a saved password alone does not produce a
    // Details line.
    if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(email))
      return null;

    var sb = new System.Text.StringBuilder();
    sb.AppendLine(L("Licc_UserNickname", name));
    sb.AppendLine(L("Licc_UserEmail", email));
    sb.AppendLine(valid ? L("Licc_ValidUser") : L("Licc_NewUserNotRegistered"));
    return sb.ToString();
  }

  private void UpdateButtons()
  {
    // Nickname and e-mail are trimmed the same way the handlers send them; the password is taken
    // untrimmed, so spaces count.
    var nameVal = (UserBox.Text ?? "").Trim();
    var emailVal = (EmailBox.Text ?? "").Trim();
    var pwd = PwdBox.Text ?? "";
    ChangeUserButton.IsEnabled = LicenseUtilityRules.CanChangeUserName(
      nameVal, emailVal, pwd, SavedUserName, SavedEmail, SavedPassword);
    ChangeEmailButton.IsEnabled = LicenseUtilityRules.CanChangeEmail(
      nameVal, emailVal, pwd, SavedUserName, SavedEmail, SavedPassword);
    ChangePwdButton.IsEnabled = LicenseUtilityRules.CanChangePassword(
      nameVal, emailVal, pwd, SavedUserName, SavedEmail, SavedPassword);
  }

  private async void OnChangeUserClick(object? sender, RoutedEventArgs e)
  {
    if (LicenseManager is null || OwnerWindow is not { } owner) return;
    var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text) ?? "";
    var user = (UserBox.Text ?? "").Trim();
    var email = (EmailBox.Text ?? "").Trim();
    // Only the SHA1 of the typed password goes to the webservice.
    var pwd = LicenseHelper.GetSha1(PwdBox.Text ?? "");

    try
    {
      var response = await LicenseManager.UpdateUserNameAsync(key, user, email, pwd);
      if (response is not null && !response.HasError)
      {
        // Only the nickname is stored; pending e-mail or password edits stay unsaved.
        // UpdateButtons then compares against the new saved nickname.
        Settings?.Set("UserName", user);
        Settings?.Save();
        UpdateButtons();
        await Ok(owner, L("Licc_NicknameModifiedSuccessfully"));
        await RefreshDetailsAsync();
      }
      else if (response is not null && response.InfoText == "UserNameAlreadyExists")
      {
        await Fail(owner, L("Licc_UserNameAlreadyExists"));
        // Restore the field to the saved value without the handler re-arming the button.
        _loading = true;
        UserBox.Text = SavedUserName;
        _loading = false;
        UpdateButtons();
      }
      else
        await Fail(owner, L("Licc_AnErrorOccuredDetail", response?.Error ?? ""));
    }
    catch (Exception ex)
    {
      await Fail(owner, L("Licc_AnErrorOccuredDetail", ex.Message));
    }
  }

  private async void OnChangeEmailClick(object? sender, RoutedEventArgs e)
  {
    if (LicenseManager is null || OwnerWindow is not { } owner) return;
    var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text) ?? "";
    var user = (UserBox.Text ?? "").Trim();
    var email = (EmailBox.Text ?? "").Trim();
    var pwd = LicenseHelper.GetSha1(PwdBox.Text ?? "");

    try
    {
      var response = await LicenseManager.UpdateEmailAsync(key, user, email, pwd);
      if (response is not null && !response.HasError)
      {
        Settings?.Set("Email", email);
        Settings?.Save();
        UpdateButtons();
        await Ok(owner, L("Licc_EmailModifiedSuccessfully"));
        await RefreshDetailsAsync();
      }
      else if (response is not null && response.InfoText == "EmailAlreadyExists")
      {
        await Fail(owner, L("Licc_UserWithEmailAlreadyExists"));
        // Same restore as for the nickname: the box returns to the saved e-mail without the
        // handler firing mid-change.
        _loading = true;
        EmailBox.Text = SavedEmail;
        _loading = false;
        UpdateButtons();
      }
      else
        await Fail(owner, L("Licc_AnErrorOccuredDetail", response?.Error ?? ""));
    }
    catch (Exception ex)
    {
      await Fail(owner, L("Licc_AnErrorOccuredDetail", ex.Message));
    }
  }

  // The webservice takes the account's current SHA1 alongside its new one; the saved plain
  // password is still on file at this point, so the old hash is read from it.
  private async void OnChangePwdClick(object? sender, RoutedEventArgs e)
  {
    if (LicenseManager is null || OwnerWindow is not { } owner) return;
    var key = LicenseUtilityRules.TrimLicenseKey(KeyBox.Text) ?? "";
    var user = (UserBox.Text ?? "").Trim();
    var email = (EmailBox.Text ?? "").Trim();
    var newPwd = PwdBox.Text ?? "";

    try
    {
      var newSha = LicenseHelper.GetSha1(newPwd);
      // The old hash comes from the saved plain password, not from any stored SHA1.
      var oldSha = LicenseHelper.GetSha1(SavedPassword);
      var response = await LicenseManager.UpdatePasswordAsync(key, user, email, newSha, oldSha);
      if (response is not null && !response.HasError)
      {
        // Both the plain password and its SHA1 are stored. Unlike the other handlers, this one
        // does not call RefreshDetailsAsync afterwards, so the Details validity line is not
        // refreshed.
        Settings?.Set("Password", newPwd);
        Settings?.Set("PasswordSha1", newSha);
        Settings?.Save();
        UpdateButtons();
        await Ok(owner, L("Licc_PasswordModifiedSuccessfully"));
      }
      else
        await Fail(owner, L("Licc_AnErrorOccuredDetail", response?.Error ?? ""));
    }
    catch (Exception ex)
    {
      await Fail(owner, L("Licc_AnErrorOccuredDetail", ex.Message));
    }
  }

  private static Task Ok(Window owner, string message)
    => MessageBox.ShowAsync(owner, message, Loc.Instance["Licc_SuccessTitle"],
      MessageBoxIcon.Information);

  private static Task Fail(Window owner, string message)
    => MessageBox.ShowAsync(owner, message, Loc.Instance["Licc_ErrorTitle"], MessageBoxIcon.Error);

  /// <summary>
  /// A parsable value is passed to L as a DateTime and formatted there; null or unparsable text
  /// passes through unchanged, for example "n/a" stays the string "n/a".
  /// </summary>
  private static object? AsDate(string? value)
    => DateTime.TryParse(value, out var dt) ? dt : (object?)value;
}
