using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using System.Diagnostics;
using DorsaTia.Managers;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Models;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
  /// <summary>
  /// First page of the license wizard: shows the state of the stored license key and the cloud
  /// account, and sends messages to navigate to the register, activate, check and credentials
  /// pages.
  /// </summary>
  public class LicenseUtilityInfoViewModel : ViewModelBase, IWizardPage
  {
    private string _licenseKey;

    private bool _isLicenseKeyValid;

    private bool _isLicenseSerialNumberValid;

    private int? _licenseSerialNumber;

    private int? _licenseValidDays;

    private int? _licenseRemainingDays;

    private bool _isCreateDateValid;

    private string _licenseDetails;

    private string _userName;

    private string _email;

    private string _password;

    private bool _isUserDataValid;

    private string _userDetails;

    private string _licenseRemainingDaysDisplayText;

    private ICommand _openShopCommand;

    private ICommand _registerLicenseCommand;

    private ICommand _saveCredentialsCommand;

    private ICommand _activateLicenseCommand;

    private ICommand _checkLicenseCommand;

    /// <summary>
    /// Gets the main view model.
    /// </summary>
    /// <value>The main view model.</value>
    public MainViewModel MainViewModel { get; private set; }

    /// <summary>
    /// Gets the parent view model.
    /// </summary>
    public LicenseUtilityMainViewModel ParentViewModel { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseUtilityInfoViewModel"/> class.
    /// </summary>
    /// <param name="parentViewModel">The parent view model.</param>
    public LicenseUtilityInfoViewModel(LicenseUtilityMainViewModel parentViewModel)
    {
      this.ParentViewModel = parentViewModel;
      this.MainViewModel = parentViewModel.MainViewModel;
    }

    /// <summary>
    /// Handle property changed event.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // if the property LicenseKey is changed, then we exchange the activation key with trimmed value
      if (propertyName == nameof(LicenseKey) && !string.IsNullOrEmpty(this._licenseKey))
      {
        // This trims the backing field directly and raises no further change notification, so a
        // key that was already stored keeps no surrounding whitespace.
        this._licenseKey = this._licenseKey.Trim();
      }

      // if the property UserName is changed, then we test if the user name is valid
      if (propertyName == nameof(UserName))
      {
        // The results of these validity checks are thrown away here; the checks that take effect
        // are in RefreshUserDetails.
        LicenseUtilityCommon.IsUserNameValid(this.UserName);
      }

      // if the property Email is changed, then we test if the email is valid
      if (propertyName == nameof(Email))
      {
        LicenseUtilityCommon.IsEmailValid(this.Email);
      }

      // if the property Password is changed, then we test if the password is valid
      if (propertyName == nameof(Password))
      {
        LicenseUtilityCommon.IsPasswordValid(this.Password);
      }

      base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    async Task IWizardPage.RefreshAsync()
    {
      // reset user data
      this.UserName = DorsaTia.Properties.Settings.Default.UserName;
      // The credentials are reloaded from the saved settings on every refresh, so values typed but
      // not saved are lost when this page is shown again.
      this.Email = DorsaTia.Properties.Settings.Default.Email;
      this.Password = DorsaTia.Properties.Settings.Default.Password;
      this.LicenseKey = LicenseManager.Current.GetLicenseKey();
      // License details are refreshed before user details, and both await cloud calls, so the
      // colour and remaining-day notifications below see the new values.
      await this.RefreshLicenseDetails();
      await this.RefreshUserDetails();
      // LicenseExpirationColor is computed and has no backing field, so it must be raised by hand
      // after LicenseRemainingDays changes.
      this.OnPropertyChanged(nameof(this.LicenseExpirationColor));
      this.OnPropertyChanged(nameof(this.LicenseRemainingDays));
    }

    /// <summary>
    /// Saves the changes.
    /// </summary>
    /// <returns>Task.</returns>
    Task IWizardPage.SaveChanges()
    {
      return Task.CompletedTask;
    }

    Type IWizardPage.GetPreviousView()
    {
      // Null tells the parent that this page has no previous page; PrevPageCommand then returns to
      // the first page, which is this one.
      return null;
    }

    /// <summary>
    /// Gets or sets the license key.
    /// </summary>
    /// <value>The license key.</value>
    public string LicenseKey
    {
      get => this._licenseKey;
      // The key is trimmed before storing, so trailing whitespace never counts as a change.
      set => this.SetProperty(ref this._licenseKey, LicenseUtilityCommon.TrimLicenseKey(value));
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is license key valid.
    /// </summary>
    /// <value><c>true</c> if this instance is license key valid; otherwise, <c>false</c>.</value>
    public bool IsLicenseKeyValid
    {
      get => this._isLicenseKeyValid;
      set => this.SetProperty(ref this._isLicenseKeyValid, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is license serial number valid.
    /// </summary>
    /// <value><c>true</c> if this instance is license serial number valid; otherwise, <c>false</c>.</value>
    public bool IsLicenseSerialNumberValid
    {
      get => this._isLicenseSerialNumberValid;
      set => this.SetProperty(ref this._isLicenseSerialNumberValid, value);
    }

    /// <summary>
    /// Gets or sets the license serial number.
    /// </summary>
    /// <value>The license serial number.</value>
    public int? LicenseSerialNumber
    {
      get => this._licenseSerialNumber;
      set => this.SetProperty(ref this._licenseSerialNumber, value);
    }

    /// <summary>
    /// Gets or sets the license valid days.
    /// </summary>
    /// <value>The license valid days.</value>
    public int? LicenseValidDays
    {
      get => this._licenseValidDays;
      set => this.SetProperty(ref this._licenseValidDays, value);
    }

    /// <summary>
    /// Gets or sets the license remaining days.
    /// </summary>
    /// <value>The license remaining days.</value>
    public int? LicenseRemainingDays
    {
      get => this._licenseRemainingDays;
      set => this.SetProperty(ref this._licenseRemainingDays, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is create date valid.
    /// </summary>
    /// <value><c>true</c> if this instance is create date valid; otherwise, <c>false</c>.</value>
    public bool IsCreateDateValid
    {
      get => this._isCreateDateValid;
      set => this.SetProperty(ref this._isCreateDateValid, value);
    }

    /// <summary>
    /// Gets or sets the license details.
    /// </summary>
    /// <value>The license details.</value>
    public string LicenseDetails
    {
      get => this._licenseDetails;
      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          value = value.Trim();
        }

        this.SetProperty(ref this._licenseDetails, value);
      }
    }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
      get => this._userName;
      set => this.SetProperty(ref this._userName, value);
    }

    /// <summary>
    /// Gets or sets the email.
    /// </summary>
    /// <value>The email.</value>
    public string Email
    {
      get => this._email;
      set => this.SetProperty(ref this._email, value);
    }

    /// <summary>
    /// Gets or sets the password (cleartext).
    /// </summary>
    /// <value>The password.</value>
    public string Password
    {
      get => this._password;
      set => this.SetProperty(ref this._password, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is user data valid.
    /// </summary>
    /// <value><c>true</c> if this instance is user data valid; otherwise, <c>false</c>.</value>
    public bool IsUserDataValid
    {
      get => this._isUserDataValid;
      set => this.SetProperty(ref this._isUserDataValid, value);
    }

    /// <summary>
    /// Gets or sets the user details.
    /// </summary>
    /// <value>The user details.</value>
    public string UserDetails
    {
      get => this._userDetails;
      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          value = value.Trim();
        }

        this.SetProperty(ref this._userDetails, value);
      }
    }

    public string LicenseRemainingDaysDisplayText
    {
      get => this._licenseRemainingDaysDisplayText;
      set => this.SetProperty(ref this._licenseRemainingDaysDisplayText, value);
    }

    /// <summary>
    /// Gets the color of the license expiration.
    /// </summary>
    /// <value>The color of the license expiration.</value>
    public SolidColorBrush LicenseExpirationColor
    {
      get
      {
        if (this.LicenseRemainingDays.HasValue)
        {
          // At 14 remaining days or fewer the colour is red; for example 14 gives red and 15 gives
          // green. With no value the colour is green.
          if (this.LicenseRemainingDays.Value <= 14)
          {
            return new SolidColorBrush(Color.FromRgb(200, 0, 0));
          }
        }

        return new SolidColorBrush(Color.FromRgb(0, 128, 0));
      }
    }

    /// <summary>
    /// Refreshes the license details.
    /// </summary>
    private async Task RefreshLicenseDetails()
    {
      try
      {
        // test whether license key is valid
        if (string.IsNullOrEmpty(this.LicenseKey))
        {
          // With no key, every derived value is cleared so that no old license data stays on
          // screen. The user details are still refreshed afterwards.
          this.IsLicenseKeyValid = false;
          this.LicenseDetails = null;
          this.LicenseRemainingDaysDisplayText = null;
          this.LicenseValidDays = null;
          this.LicenseRemainingDays = null;
          return;
        }

        var respCheck = await LicenseManager.Current.CheckCredentialsAsync(
          this.LicenseKey,
          this.UserName,
          this.Email,
          this.Password);
        // A null response, an error, or a false flag for either the key or the user ends here. The
        // serial, days and create-date fields keep their previous values in that case.
        if (respCheck == null || respCheck.HasError || respCheck.IsLicenseKeyValid == false || respCheck.IsUserValid == false)
        {
          this.LicenseDetails = Resources.Text_CurrentCredentialsAreInvalid;
          this.IsLicenseKeyValid = false;
          return;
        }

        this.LicenseSerialNumber = respCheck.Serial;
        this.LicenseValidDays = respCheck.ValidDays;
        this.LicenseRemainingDays = respCheck.RemainingDays;
        // A null IsLicenseKeyValid counts as invalid.
        this.IsLicenseKeyValid = respCheck.IsLicenseKeyValid ?? false;
        this.IsCreateDateValid = LicenseManager.Current.IsCreateDateValid(this.LicenseKey);
        this.IsLicenseSerialNumberValid = respCheck.Serial > 0;

        DateTime? createdAt = null;
        // TryParse uses the current culture; if CreatedAt cannot be parsed, createdAt stays null
        // and the detailed text is skipped.
        if (DateTime.TryParse(respCheck.CreatedAt, out DateTime createValue))
        {
          createdAt = createValue;
        }

        int valLicenseValidDays = respCheck.ValidDays;
        int? valSerialNumber = respCheck.Serial;
        // Restore or activation is only offered while RemainingDays is above zero; at 0 the
        // license counts as expired.
        bool valRestorePossible = respCheck.RemainingDays > 0;

        if (this.IsLicenseKeyValid)
        {
          // The detailed text needs all three values: a parsed create date, a positive validity
          // period and a serial number.
          if (createdAt.HasValue && valLicenseValidDays > 0 && valSerialNumber.HasValue)
          {
            var buffer = new StringBuilder();
            buffer.AppendLine($"{Resources.Text_LicenseCreatedAt}: {createdAt.Value.ToShortDateString()}");
            buffer.AppendLine($"{Resources.Text_SerialNumber}: {valSerialNumber}");

            if (valRestorePossible)
            {
              buffer.AppendLine($"{Resources.Text_RegisteredAt}: {respCheck.InstalledAt.ToShortDateString()}");
              buffer.AppendLine($"{Resources.Text_RestoreOrActivatePossible}");
            }
            else
            {
              buffer.AppendLine($"{Resources.Text_RegisteredAt}: {respCheck.InstalledAt.ToShortDateString()} - {Resources.Text_LicenseHasExpired}");
              buffer.AppendLine($"{Resources.Text_ActivationOrRestoreNotPossible}");
              // An expired key is marked invalid after the details are built, so the text still
              // shows its dates.
              this.IsLicenseKeyValid = false;
            }

            this.LicenseDetails = buffer.ToString().Trim();
            this.LicenseRemainingDaysDisplayText = $"{Resources.Text_Duration}: {valLicenseValidDays} {Resources.Text_Days} - {Resources.Text_RemainingDays}: {this.LicenseRemainingDays}";
            return;
          }

          this.LicenseDetails = Resources.Text_EnterValidLicenseKey;
          return;
        }

        // show some more details about license
        if (string.IsNullOrEmpty(this.LicenseKey))
        {
          this.LicenseDetails = Resources.Text_EnterValidLicenseKey;
        }

        if (createdAt.HasValue && valLicenseValidDays > 0 && valSerialNumber.HasValue)
        {
          var restorePossible = valRestorePossible ? Resources.Text_Yes : Resources.Text_No;
          this.LicenseDetails = $"{Resources.Text_CreateDate}: {createdAt.Value.ToShortDateString()}  {Resources.Text_RestorePossible}: {restorePossible}";
        }
        else
        {
          this.LicenseDetails = Resources.Text_LicenseKeyNotValid;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"LicenseUtilityInfoViewModel.RefreshLicenseDetails failed: {ex}", LogCategory.Error.ToString());
      }
    }

    /// <summary>
    /// Refreshes the user details.
    /// </summary>
    private async Task RefreshUserDetails()
    {
      try
      {
        // test whether user exists in cloud
        this.UserDetails = null;
        this.IsUserDataValid = false;
        // All three fields must pass local validation before the cloud is queried.
        if (!LicenseUtilityCommon.IsUserNameValid(this.UserName) ||
            !LicenseUtilityCommon.IsEmailValid(this.Email) ||
            !LicenseUtilityCommon.IsPasswordValid(this.Password))
        {
          // user definition is not conform - therefore there cannot be a user in cloud
          return;
        }

        var userResponse = await LicenseManager.Current.CheckUserDataV7Async(this.UserName, this.Email, this.Password);
        // The service signals success with the literal info text "Valid"; any other text falls
        // through to the error handling.
        if (userResponse != null && userResponse.HasInfoText && userResponse.InfoText == "Valid")
        {
          if (userResponse.UserInfo != null &&
              userResponse.UserInfo.CreatedAtDateTime == null)
          {
            this.UserDetails = Resources.Text_NewUserNotRegisteredInTheCloud;
            return;
          }

          // When UserInfo is null, the created-at part is left empty.
          this.UserDetails = $"{Resources.Label_Nickname}: {this.UserName}{Environment.NewLine}{Resources.Label_Email}: {this.Email}{Environment.NewLine}{Resources.Text_UserCreatedAt}: {userResponse.UserInfo?.CreatedAtDateTime.Value.ToShortDateString()}{Environment.NewLine}{Resources.Text_ValidUser}";
          this.IsUserDataValid = true;
          return;
        }

        if (userResponse != null && userResponse.HasError)
        {
          // The error strings must match the service exactly, including the casing of
          // "EmailNotvalid".
          if (userResponse.Error == "UserNotFound")
          {
            this.UserDetails = $"{Resources.Label_Nickname}: {this.UserName}{Environment.NewLine}{Resources.Label_Email}: {this.Email}{Environment.NewLine}{Resources.Text_NewUserNotRegisteredInTheCloud}";
            return;
          }

          if (userResponse.Error == "EmailNotvalid")
          {
            this.UserDetails = $"{Resources.Text_UserRegistredInTheCloud}{Environment.NewLine}{Resources.Text_EmailNotValid}";
            return;
          }

          if (userResponse.Error == "PasswordNotValid")
          {
            this.UserDetails = $"{Resources.Text_UserRegistredInTheCloud}{Environment.NewLine}{Resources.Text_PasswordNotValid}";
            return;
          }

          this.UserDetails = Resources.Text_CheckingTheUserDataFailed;
        }
      }
      catch (CloudAccessException cloudAccessException)
      {
        // Cloud access failures are logged as warnings, not errors, and leave the user details
        // empty.
        Trace.WriteLine("LicenseUtilityPasswordViewModel.RefreshUserDetails failed: " + cloudAccessException.MessageEx, LogCategory.Warning.ToString());
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"LicenseUtilityInfoViewModel.RefreshUserDetails failed: {ex}", LogCategory.Error.ToString());
      }
    }

    /// <summary>
    /// Gets the open shop command.
    /// </summary>
    /// <value>The open shop command.</value>
    public ICommand OpenShopCommand =>
      this._openShopCommand ?? (this._openShopCommand = new CommandHandler(() => this.ExecuteOpenShopCommand(), () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the open shop command.
    /// </summary>
    private void ExecuteOpenShopCommand()
    {
      // open Shop URL in the browser - depends on whether UI culture is de-DE
      if (Settings.Default.CurrentUICulture == "de-DE")
      {
        HelpManager.DisplayHelpTopic("https://www.routeportal.example/produkt/pro-edition");
        return;
      }

      HelpManager.DisplayHelpTopic("https://www.routeportal.example/en/produkt/pro-edition-en");
    }

    /// <summary>
    /// Gets the register license command.
    /// </summary>
    /// <value>The register license command.</value>
    public ICommand RegisterLicenseCommand =>
      this._registerLicenseCommand ?? (this._registerLicenseCommand = new CommandHandler(() => this.ExecuteRegisterLicenseCommand(), () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the register license command.
    /// </summary>
    private void ExecuteRegisterLicenseCommand()
    {
      // navigate to registration page
      Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityRegisterViewModel)));
    }

    /// <summary>
    /// Gets the save credentials command.
    /// </summary>
    /// <value>The save credentials command.</value>
    public ICommand SaveCredentialsCommand =>
      this._saveCredentialsCommand ?? (this._saveCredentialsCommand = new CommandHandler(() => this.ExecuteSaveCredentialsCommand(), () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the save credentials command.
    /// </summary>
    private void ExecuteSaveCredentialsCommand()
    {
      // navigate to credentials page
      Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityCredentialsViewModel)));
    }

    /// <summary>
    /// Gets the activate license command.
    /// </summary>
    /// <value>The activate license command.</value>
    public ICommand ActivateLicenseCommand =>
      this._activateLicenseCommand ?? (this._activateLicenseCommand = new CommandHandler(() => this.ExecuteActivateLicenseCommand(), () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the activate license command.
    /// </summary>
    private void ExecuteActivateLicenseCommand()
    {
      // navigate to activate page
      Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityActivateViewModel)));
    }

    /// <summary>
    /// Gets the check license command.
    /// </summary>
    /// <value>The check license command.</value>
    public ICommand CheckLicenseCommand =>
      this._checkLicenseCommand ?? (this._checkLicenseCommand = new CommandHandler(() => this.ExecuteCheckLicenseCommand(), () => !this.ParentViewModel.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the check license command.
    /// </summary>
    private void ExecuteCheckLicenseCommand()
    {
      // navigate to check page
      Messenger.Default.Send(new LicenseUtilityNavigateToMessage(typeof(LicenseUtilityCheckViewModel)));
    }
  }
}
