/*
 * A wizard page for entering a license key together with nickname, e-mail and password. It decides
 * from the key and the server's registration date whether first registration is still open, and if
 * so registers the key. Edits in any box re-evaluate the page unless the page is filling the boxes
 * itself. CheckLicenseKeyAsync sets the key flags and the summary in Details, and UpdateButtons
 * turns those flags and the box contents into button states. When the first-registration deadline
 * has passed and the server confirms the entered credentials match the key, the credentials are
 * saved and the page switches to "Activate".
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility
{
    // Registrieren: Lizenzschluessel, Nickname, E-Mail und Passwort in EINEM Schritt angeben.
    // Ist die Erstregistrierung nicht mehr moeglich, wird bei passenden Zugangsdaten
    // zur Aktivierung gewechselt
    public partial class LicenseUtilityRegisterView : WizardPageBase
    {
        /// <summary>
        /// Set by CheckLicenseKeyAsync. It starts from whether the key could be parsed. A key that
        /// is already registered is valid only while days remain, and a key past its deadline is
        /// never valid.
        /// </summary>
        private bool _isLicenseKeyValid;
        /// <summary>
        /// True only for a parsed key that the server reports as never registered and that was
        /// created less than 90 days ago.
        /// </summary>
        private bool _isRegisterLicenseSupported;
        private bool _isActivateLicenseSupported;
        /// <summary>
        /// Silences the TextChanged handlers while the page writes into the boxes itself, so a bulk
        /// fill does not start one key check or server request per box.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Progress identifier shared by every Open, Increment, SetText and Close call in
        /// OnRegisterClick, so they all address the same indicator.
        /// </summary>
        private const string FortschrittRegistrieren = "LizenzWerkzeugRegistrieren";

        public LicenseUtilityRegisterView()
        {
            InitializeComponent();

            // Only key edits start the asynchronous, server-backed check (its task is discarded).
            // Edits to the user fields just redraw the user text and the buttons.
            Key.TextChanged += (_, _) => { if (!_loading) _ = CheckLicenseKeyAsync(); };
            UserBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
            EmailBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
            PwdBox.TextChanged += (_, _) => { if (!_loading) RefreshUserDetails(); };
        }

        /// <summary>
        /// Resolved by name on each access, not cached.
        /// </summary>
        private TextBox Key => this.FindControl<TextBox>("KeyBox");

        public override void OnPageActivated()
        {
            // Set before filling the boxes so the handlers stay silent until all four values are
            // in place.
            _loading = true;

            Key.Text = LicenseManager?.GetLicenseKey() ?? "";
            UserBox.Text = Settings?.Get<string>("UserName", "") ?? "";
            EmailBox.Text = Settings?.Get<string>("Email", "") ?? "";
            PwdBox.Text = Settings?.Get<string>("Password", "") ?? "";

            _loading = false;

            // Offline mode makes every box read-only; UpdateButtons separately disables both
            // buttons.
            bool offline = IsOfflineModeActive;
            Key.IsReadOnly = offline;
            UserBox.IsReadOnly = offline;
            EmailBox.IsReadOnly = offline;
            PwdBox.IsReadOnly = offline;

            // A single explicit check after loading, standing in for the TextChanged events that
            // _loading suppressed.
            _ = CheckLicenseKeyAsync();
        }

        public override void OnPageDeactivated()
        {
            // Name and e-mail are saved trimmed; the password is saved exactly as typed.
            Settings?.Set("UserName", (UserBox.Text ?? "").Trim());
            Settings?.Set("Email", (EmailBox.Text ?? "").Trim());
            Settings?.Set("Password", PwdBox.Text ?? "");
            Settings?.Save();
        }

        // Validiert den Schluessel und bestimmt, welche Aktion moeglich ist
        private async Task CheckLicenseKeyAsync()
        {
            // Nothing in this method sets the flag back to true.
            _isActivateLicenseSupported = false;

            // A null result gets the generic prompt; a non-null key that fails the serial check
            // gets the more specific hint.
            string key = LicenseUtilityRules.TrimLicenseKey(Key.Text);
            if (key == null || !LicenseHelper.IsSerialNumberValid(key))
            {
                _isLicenseKeyValid = false;
                _isRegisterLicenseSupported = false;

                string hint = key == null
                              ? L("Licc_EnterValidLicenseKey")
                              : L("Licc_EnterValidLicenseKeyHint");

                // The user details are still shown, with the license marked invalid.
                Details.Update(hint, UserDetailsText(out bool hintUserValid), false, hintUserValid);
                UpdateButtons();
                return;
            }

            int? serial = LicenseHelper.GetLicenseSerialNumber(key);
            int? validDays = LicenseHelper.GetLicenseValidDays(key);
            DateTime? createDate = LicenseHelper.GetLicenseCreateDate(key);

            // Provisional validity: all three values could be read from the key. The registered
            // and expired branches below override it.
            _isLicenseKeyValid = serial != null && validDays != null && createDate != null;

            // Null covers every case: never registered, no manager, server error, an unparseable
            // date or an exception.
            DateTime? registeredAt = await GetRegistrationDateAsync(key);

            // Example: validDays 30 and a registration 30 days ago give registeredAt + 30 ==
            // today, so the key counts as expired on that day.
            bool expired = validDays != null && registeredAt != null &&
                           registeredAt.Value.AddDays(validDays.Value) <= DateTime.Today;

            // Example: a key created 89 days ago has its deadline tomorrow, which is still in the
            // future, so registration is possible; at exactly 90 days the deadline equals today
            // and it is not.
            _isRegisterLicenseSupported = !expired
                                          && registeredAt == null
                                          && createDate != null
                                          && validDays != null
                                          && createDate.Value.AddDays(90) > DateTime.Today;

            var sb = new System.Text.StringBuilder();

            if (_isRegisterLicenseSupported)
            {
                if (createDate != null)
                    sb.AppendLine(L("Licc_LicenseCreatedAt", createDate.Value));

                sb.AppendLine(L("Licc_SerialNumber", serial));
                sb.AppendLine(L("Licc_RemainingDays", validDays));
                sb.AppendLine(L("Licc_InitialRegistrationPossible"));
            }
            else if (registeredAt != null)
            {
                // Example: validDays 365, registered 400 days ago: 365 − 400 = −35, clamped to 0.
                // The (int) cast drops partial days.
                int remaining = validDays == null
                                ? 0
                                : Math.Max(0, validDays.Value - (int)(DateTime.Today - registeredAt.Value).TotalDays);

                sb.AppendLine(L("Licc_SerialNumber", serial));

                if (createDate != null)
                    sb.AppendLine(L("Licc_LicenseCreatedAt", createDate.Value));

                sb.AppendLine(L("Licc_RemainingDays", remaining));
                sb.AppendLine(expired
                              ? L("Licc_LicenseRegisteredAtExpired", registeredAt.Value)
                              : L("Licc_LicenseRegisteredAt", registeredAt.Value));

                // With 0 remaining days the key is invalid, so the Register and Activate buttons
                // stay disabled.
                _isLicenseKeyValid = remaining > 0;
            }
            else
            {
                // Nie registriert und Frist abgelaufen → kein Weg mehr. Passen die
                // eingetragenen Zugangsdaten zum Schluessel, wird auf Aktivieren umgeschaltet
                sb.AppendLine(L("Licc_SerialNumber", serial));

                if (createDate != null)
                {
                    sb.AppendLine(L("Licc_LicenseCreatedAt", createDate.Value));
                    sb.AppendLine(L("Licc_InitialRegistrationValidBefore", createDate.Value.AddDays(90)));
                }

                sb.AppendLine(L("Licc_RegistrationDeadlineExpired"));

                _isLicenseKeyValid = false;

                // Details is drawn before the credential check, so the deadline message stays
                // visible if the check fails or returns early.
                Details.Update(sb.ToString(), UserDetailsText(out bool expiredUserValid), _isLicenseKeyValid, expiredUserValid);
                UpdateButtons();

                // Awaited last. On success it leaves the page, so nothing may run after it.
                await PruefeZugangsdatenUndWechseleZurAktivierung(key);
                return;
            }

            Details.Update(sb.ToString(), UserDetailsText(out bool userValid), _isLicenseKeyValid, userValid);
            UpdateButtons();
        }

        // Liegen die eingetragenen Zugangsdaten vollstaendig und korrekt vor, gehoeren
        // sie zu diesem Schluessel: Dann wird zur Aktivierung gewechselt
        private async Task PruefeZugangsdatenUndWechseleZurAktivierung(string key)
        {
            // The manager is read once, so the null check and the call below use the same
            // instance.
            LicenseManager verwalter = LicenseManager;
            string user = (UserBox.Text ?? "").Trim();
            string email = (EmailBox.Text ?? "").Trim();
            string pwd = PwdBox.Text ?? "";

            // Nothing is sent unless all three values are present.
            if (verwalter == null || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(email) ||
                string.IsNullOrEmpty(pwd))
                return;

            try
            {
                // Only the SHA-1 hash of the password is sent, with a fixed "de-DE" language code.
                CredentialsResponse resp = await verwalter.CheckCredentialsAsync(
                    key, user, email, LicenseHelper.GetSha1(pwd), "de-DE");

                if (resp == null) return;

                // The flags are nullable and must each be exactly true; a null or false flag
                // quietly leaves the page on the expired message.
                if (resp.IsLicenseKeyValid != true) return;
                if (resp.IsUserValid != true) return;
                if (resp.IsEmailValid != true) return;
                if (resp.IsPasswordValid != true) return;

                // Server bestaetigt: Diese Zugangsdaten gehoeren zu diesem Schluessel
                // → zur Aktivierung
                Settings?.Set("UserName", user);
                Settings?.Set("Email", email);
                Settings?.Set("Password", pwd);
                Settings?.Save();

                // The key is stored on the manager before navigating.
                verwalter.InterimsLicenseKey = key;
                NavigateTo?.Invoke("Activate");
            }
            catch (Exception ex)
            {
                // Failures are only traced; the page keeps showing the expired message.
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityRegisterView.PruefeZugangsdaten failed: {ex.Message}", "Warning");
            }
        }

        private void RefreshUserDetails()
        {
            // Reuses the license text already shown instead of checking the key again, so typing a
            // name or e-mail never contacts the server.
            Details.Update(CurrentLicenseText(), UserDetailsText(out bool valid), _isLicenseKeyValid, valid);
            UpdateButtons();
        }

        private string CurrentLicenseText()
        {
            var details = this.FindControl<LicenseUtilityDetailsView>("Details");
            // Falls back to an empty string when the Details control cannot be found.
            return details?.LicenseText ?? "";
        }

        private string UserDetailsText(out bool valid)
        {
            string user = (UserBox.Text ?? "").Trim();
            string email = (EmailBox.Text ?? "").Trim();
            string pwd = PwdBox.Text ?? "";

            // valid is assigned before the early return, so callers get it even when no text is
            // produced.
            valid = LicenseUtilityRules.IsUserNameValid(user) &&
                    LicenseUtilityRules.IsEmailValid(email) &&
                    LicenseUtilityRules.IsPasswordValid(pwd);

            // Null, meaning no user section, only when both name and e-mail are empty; a password
            // alone does not count.
            if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(email)) return null;

            var sb = new System.Text.StringBuilder();
            sb.AppendLine(L("Licc_UserNickname", user));
            sb.AppendLine(L("Licc_UserEmail", email));
            sb.AppendLine(valid ? L("Licc_ValidUser") : L("Licc_NewUserNotRegistered"));
            return sb.ToString();
        }

        // Liefert das Registrierungsdatum des Schluessels laut Server (v7), sonst null
        private async Task<DateTime?> GetRegistrationDateAsync(string licenseKey)
        {
            if (LicenseManager == null) return null;
            try
            {
                LicenseResponse r = await LicenseManager.CheckLicenseKeyV7Async(licenseKey);
                if (r == null || r.HasError) return null;
                // The server's InstalledAt value is used as the registration date. It is parsed
                // with the current culture.
                string regDate = r.LicenseInfo?.InstalledAt;
                return DateTime.TryParse(regDate, out DateTime dt) ? dt : null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"LicenseUtilityRegisterView.GetRegistrationDateAsync failed: {ex.Message}", "Warning");
                return null;
            }
        }

        private void UpdateButtons()
        {
            bool offline = IsOfflineModeActive;
            // userValid requires only non-empty fields; registerValid applies the format rules.
            // Register needs only the former, Activate needs both.
            bool userValid = !string.IsNullOrEmpty((UserBox.Text ?? "").Trim())
                             && !string.IsNullOrEmpty((EmailBox.Text ?? "").Trim())
                             && !string.IsNullOrEmpty(PwdBox.Text ?? "");

            bool registerValid = LicenseUtilityRules.IsUserNameValid((UserBox.Text ?? "").Trim())
                                 && LicenseUtilityRules.IsEmailValid((EmailBox.Text ?? "").Trim())
                                 && LicenseUtilityRules.IsPasswordValid(PwdBox.Text ?? "");

            this.FindControl<Button>("RegisterButton").IsEnabled =
                !offline && _isLicenseKeyValid && _isRegisterLicenseSupported && userValid;

            var activateButton = this.FindControl<Button>("ActivateButton");
            // Nur anbieten, solange diese Installation noch keine gueltige Lizenz hat
            bool needsActivation = !offline && LicenseManager?.HasValidLicense != true && _isLicenseKeyValid;
            activateButton.IsEnabled = needsActivation && _isActivateLicenseSupported && registerValid && userValid;
            // The Activate button is hidden whenever it is disabled.
            activateButton.IsVisible = activateButton.IsEnabled;
        }

        // Import: Schluessel samt Zugangsdaten aus einer Datei uebernehmen und neu pruefen
        private async void OnImportClick(object sender, RoutedEventArgs e)
        {
            var ergebnis = await LicenseUtilityCommon.ImportLicenseOrCredentialsAsync(this);
            // A null result is a cancelled import and shows nothing.
            if (ergebnis == null) return;

            if (ergebnis.LicenseKey == null)
            {
                var importOwner = OwnerWindow;
                // The error box appears only when an owner window exists; otherwise the bad import
                // is dropped silently.
                if (importOwner != null)
                    await MessageBox.ShowAsync(importOwner, L("Licc_SelectValidLicenseFile"),
                                               L("Licc_ErrorTitle"), MessageBoxIcon.Error);
                return;
            }

            // Imported fields that are empty do not overwrite what the user already typed.
            _loading = true;
            Key.Text = ergebnis.LicenseKey;
            if (!string.IsNullOrEmpty(ergebnis.UserName)) UserBox.Text = ergebnis.UserName;
            if (!string.IsNullOrEmpty(ergebnis.Email)) EmailBox.Text = ergebnis.Email;
            if (!string.IsNullOrEmpty(ergebnis.Password)) PwdBox.Text = ergebnis.Password;
            _loading = false;

            // One explicit check after the suppressed fill.
            await CheckLicenseKeyAsync();
        }

        private async void OnRegisterClick(object sender, RoutedEventArgs e)
        {
            // Without a manager or an owner window for message boxes, the click does nothing.
            if (LicenseManager == null || OwnerWindow is not { } owner) return;

            string key = LicenseUtilityRules.TrimLicenseKey(Key.Text);
            string user = (UserBox.Text ?? "").Trim();
            string email = (EmailBox.Text ?? "").Trim();
            string pwd = PwdBox.Text ?? "";

            // A key that trims to null ends the click without any message.
            if (key == null) return;

            try
            {
                Progress.Open(L("Licc_ProgressRegisterUser"), 0, 4, 1, FortschrittRegistrieren);

                // Hashed once and reused by all three server calls.
                string sha = LicenseHelper.GetSha1(pwd);

                // 1. Vorpruefung: Bereits registrierte Schluessel sofort melden und nicht
                // nochmals erstregistrieren
                try
                {
                    LicenseResponse pruefung =
                        await LicenseManager.CheckLicenseKeyAsync(key, user, email, sha, "de-DE");

                    // Any error-free answer with positive remaining days counts as already
                    // registered. The install date is reported as an information message and
                    // registration stops. A failing pre-check is only traced, and registration
                    // continues.
                    if (pruefung is { HasError: false } &&
                        pruefung.LicenseInfo?.RemainingDays > 0)
                    {
                        Progress.Close(FortschrittRegistrieren);

                        await MessageBox.ShowAsync(owner,
                                                   L("Licc_LicenseAlreadyRegisteredOn",
                                                       AsDate(pruefung.LicenseInfo.InstalledAt)),
                                                   L("Licc_SuccessTitle"), MessageBoxIcon.Information);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"Register/Pre-Check: {ex.Message}", "Information");
                }

                Progress.Increment(FortschrittRegistrieren);
                Progress.SetText(L("Licc_ProgressRegisterLicense"), FortschrittRegistrieren);

                await Task.Delay(500);

                // 2. der Benutzer ist u. U. schon vorhanden (auch bei anderem Schluessel)
                //    ⇒ ohne Weiteres linken; erst ein echter Datenfehler bricht ab
                UserResponse userResp = await LicenseManager.AddUserAsync(user, email, sha);

                await Task.Delay(500);

                // The step passes when there is no error or the user or e-mail already exists. A
                // null response matches no pattern, so it fails with a null error and FailAsync
                // shows the generic message.
                if (userResp is not
                    ({ HasError: false } or { Error: "UserNameAlreadyExists" or "EmailAlreadyExists" }))
                {
                    Progress.Close(FortschrittRegistrieren);
                    await FailAsync(owner, userResp?.Error);
                    return;
                }

                Progress.Increment(FortschrittRegistrieren);
                Progress.SetText(L("Licc_ProgressRegisterLicense"), FortschrittRegistrieren);

                // 3. den Benutzer an den Schluessel binden
                LicenseResponse lic = await LicenseManager.AddLicenseToStoreAsync(
                    key, user, email, sha, "de-DE");

                await Task.Delay(500);

                Progress.Close(FortschrittRegistrieren);

                // A null or failed binding reports its error; the progress indicator is already
                // closed.
                if (lic == null || lic.HasError)
                {
                    await FailAsync(owner, lic?.Error);
                    return;
                }

                // Both the plain password and its SHA-1 hash are persisted.
                Settings?.Set("UserName", user);
                Settings?.Set("Email", email);
                Settings?.Set("Password", pwd);
                Settings?.Set("PasswordSha1", sha);
                Settings?.Save();

                await MessageBox.ShowAsync(owner, L("Licc_RegisterLicenseSuccess"),
                                           L("Licc_SuccessTitle"), MessageBoxIcon.Information);

                // The check runs again so the summary shows the new registration date and the
                // Register button turns off.
                await CheckLicenseKeyAsync();
            }
            catch (Exception ex)
            {
                // Close can run several times for one identifier: here, in finally and before each
                // early return.
                Progress.Close(FortschrittRegistrieren);
                await MessageBox.ShowAsync(owner, L("Licc_RegisterLicenseFailedDetail", ex.Message),
                                           L("Licc_ErrorTitle"), MessageBoxIcon.Error);
            }
            finally
            {
                Progress.Close(FortschrittRegistrieren);
            }
        }

        private static Task FailAsync(Window owner, string error)
        {
            // Null or empty errors get the generic text; otherwise the error is put into the
            // detail template. The localizer instance is used directly because this method is
            // static.
            string msg = string.IsNullOrEmpty(error)
                         ? Localization.Loc.Instance["Licc_RegisterLicenseFailed"]
                         : string.Format(Localization.Loc.Instance["Licc_RegisterLicenseFailedDetail"], error);

            return MessageBox.ShowAsync(owner, msg, Localization.Loc.Instance["Licc_ErrorTitle"], MessageBoxIcon.Error);
        }

        private void OnActivateClick(object sender, RoutedEventArgs e)
        {
            // A key that trims to null is not handed over, but navigation still happens.
            string key = LicenseUtilityRules.TrimLicenseKey(Key.Text);
            if (LicenseManager != null && key != null)
                LicenseManager.InterimsLicenseKey = key;

            // Called explicitly so the credentials are saved before leaving the page.
            OnPageDeactivated();
            NavigateTo?.Invoke("Activate");
        }

        private static object AsDate(string value)
        {
            // A parseable value is returned as a DateTime so the localized template can format it
            // as a date; otherwise the raw string passes through unchanged.
            return DateTime.TryParse(value, out DateTime dt) ? (object)dt : value;
        }
    }
}
