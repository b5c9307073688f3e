using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Elevation;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Single instance that keeps the current license in memory and persists its key and remembered
    /// expiry in Settings. It also wraps the cloud calls for users, licenses, credentials and
    /// usage. Cloud methods that take a key reject keys without a positive serial number before any
    /// network access.
    /// </summary>
    public class LicenseManager
    {
        private License currentLicense;
        private static LicenseManager current;
        /// <summary>
        /// Holds a key during registration steps before it becomes the current license.
        /// GetLicenseKey falls back to it while no current license exists.
        /// </summary>
        private string interimsLicenseKey;

        private License CurrentLicense
        {
            get => currentLicense;
            set
            {
                currentLicense = value;
                // Every assignment also rewrites or clears the remembered expiration in Settings
                // and saves them. This includes the null assignments in Close, CleanUp and
                // RemoveLicenseData. As a result, the offline Premium probe follows the in-memory
                // license.
                RememberOrForgetExpiration(value);
            }
        }

        /// <summary>
        /// Persist the expiration date and the key hash of a valid current license
        /// so that the Premium state can be determined offline at startup.
        /// If <paramref name="license"/> is null or not valid,
        /// the stored values are removed.
        /// </summary>
        private static void RememberOrForgetExpiration(License license)
        {
            try
            {
                // Only a valid license with a non-empty key is remembered. The date is written as
                // yyyy-MM-dd with the invariant culture, so GetRememberedExpirationDate can parse
                // it with the same format.
                if (license != null && license.IsValid && !string.IsNullOrEmpty(license.LicenseKey))
                {
                    Settings.Default.LastLicenseExpirationDate = license.ExpirationDate
                        .ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // The key hash is stored next to the date, so a remembered date applies only
                    // to that same key. A different current key falls back to the data decoded
                    // from the key.
                    Settings.Default.LastLicenseKeySHA1 = license.LicenseKey.GetSHA1();
                }
                else
                {
                    Settings.Default.LastLicenseExpirationDate = null;
                    Settings.Default.LastLicenseKeySHA1 = null;
                }
                // Failures here are only traced, so assigning CurrentLicense never fails because
                // the settings could not be saved.
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseManager.RememberOrForgetExpiration failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Offline-only Premium probe used at startup before any network sync.
        /// Uses the remembered expiration date if it belongs to the stored license key,
        /// otherwise the creation date and the valid days read from the license key.
        /// </summary>
        public bool IsProEditionByLocalData
        {
            get
            {
                try
                {
                    var key = Settings.Default.CurrentLicenseKey;
                    if (string.IsNullOrEmpty(key))
                    {
                        return false;
                    }

                    // A remembered date from a verified license takes precedence over the data
                    // decoded from the key.
                    var rememberedExpiration = GetRememberedExpirationDate(key);
                    if (rememberedExpiration.HasValue)
                    {
                        // The expiry is exclusive: on the expiration date itself this already
                        // returns false.
                        return rememberedExpiration.Value > DateTime.Today;
                    }

                    var createDate = LicenseHelper.GetLicenseCreateDate(key);
                    var validDays = LicenseHelper.GetLicenseValidDays(key);
                    var serial = LicenseHelper.GetLicenseSerialNumber(key);
                    // The decoded fallback needs a creation date, positive valid days and a
                    // positive serial. For example, a key created 10 days ago with 30 valid days
                    // counts as Premium for another 20 days. Any exception counts as not Premium.
                    if (createDate.HasValue && validDays.HasValue && validDays.Value > 0
                        && serial.HasValue && serial.Value > 0)
                    {
                        return createDate.Value.AddDays(validDays.Value) > DateTime.Today;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"LicenseManager.IsProEditionByLocalData failed: {ex}", "Error");
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the remembered license expiration date when a previously
        /// verified current license still matches the presented key.
        /// </summary>
        private static DateTime? GetRememberedExpirationDate(string licenseKey)
        {
            try
            {
                var encodedDate = Settings.Default.LastLicenseExpirationDate;
                // Returns null when no date is stored, the key is empty, the hash does not match,
                // or the text cannot be parsed.
                if (string.IsNullOrEmpty(encodedDate) || string.IsNullOrEmpty(licenseKey))
                {
                    return null;
                }

                var rememberedHash = Settings.Default.LastLicenseKeySHA1;
                if (!string.Equals(rememberedHash, licenseKey.GetSHA1(), StringComparison.Ordinal))
                {
                    return null;
                }

                // Format and culture must match those written in RememberOrForgetExpiration.
                if (DateTime.TryParseExact(encodedDate, "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var expirationDate))
                {
                    return expirationDate;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseManager.GetRememberedExpirationDate failed: {ex}", "Warning");
            }

            return null;
        }

        public bool HasValidLicense
        {
            get
            {
                return CurrentLicense?.IsValid ?? false;
            }
        }

        public bool IsFreeEdition
        {
            get
            {
                return !HasValidLicense;
            }
        }

        public static LicenseManager Current
        {
            get
            {
                // Created on first access; the private constructor leaves this as the only way to
                // get an instance.
                if (current == null)
                {
                    current = new LicenseManager();
                }

                return current;
            }
        }

        /// <summary>
        /// Gets the date when the license was registered.
        /// </summary>
        public DateTime? RegisteredAt
        {
            get
            {
                return CurrentLicense?.InstallDate;
            }
        }

        /// <summary>
        /// Gets the license info text.
        /// </summary>
        public string LicenseInfoText { get; private set; }

        /// <summary>
        /// Gets whether the license info text is valid.
        /// </summary>
        public bool HasLicenseInfoText
        {
            get
            {
                return !string.IsNullOrEmpty(LicenseInfoText);
            }
        }

        /// <summary>
        /// Gets the number of days valid for the current license.
        /// </summary>
        public int? DaysRemaining
        {
            get
            {
                return CurrentLicense?.RemainingDays;
            }
        }

        /// <summary>
        /// Gets whether the number of remaining days is valid.
        /// </summary>
        public bool HasDaysRemaining
        {
            get
            {
                // Null, zero and negative day counts all count as no remaining days.
                return DaysRemaining.HasValue ? DaysRemaining.Value > 0 : false;
            }
        }

        private LicenseManager()
        {
        }

        /// <summary>
        /// Verify the active license with the cloud server.
        /// </summary>
        public async Task<bool> Open()
        {
            try
            {
                // Abort if cloud services aren't available.
                if (!await CloudManager.Current.Ping(true))
                {
                    return false;
                }

                // Check if the current user is available on the cloud server.
                var userName = Settings.Default.UserName;
                var email = Settings.Default.Email;
                var password = Settings.Default.Password;
                // Uses the stored credentials; CheckUserDataV7Async hashes the password itself.
                var userResponse = await CheckUserDataV7Async(userName, email, password);
                if (userResponse == null || userResponse.HasError)
                {
                    // Did not find the user on the server.
                    return false;
                }

                // Check if the licensse is availabe on the cloud server.
                var licenseKey = Settings.Default.CurrentLicenseKey;
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return false;
                }

                // GetRegistrationDateAsync returns a "LicenseExpired" response instead of
                // throwing, and the HasError test below rejects it here.
                var result = await GetRegistrationDateAsync(licenseKey);
                if (result != null && !result.HasError)
                {
                    // Add the lcicense to the current instance.
                    CurrentLicense = new License(licenseKey, DateTime.Parse(result.LicenseInfo.InstalledAt));

                    // We can proceed now.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager CheckLicenseAsync failed: " + ex.Message, "Error");
            }

            return false;
        }

        /// <summary>
        /// Close the opened license, if any.
        /// </summary>
        public void Close()
        {
            CurrentLicense = null;
        }

        /// <summary>
        /// Manages the license.
        /// </summary>
        /// <param name="owner">The owner window.</param>
        /// <returns>Returns the result of the key, if any.</returns>
        internal async Task<License> ManageLicenseCore(Window owner, string licenseKey)
        {
            try
            {
                // Abort if cloud services aren't available.
                var available = await EnsureCloudSericesAreAvailable();
                if (!available)
                {
                    return null;
                }

                var manageView = new LicenseUtilityMainView { Owner = owner };
                var manageViewModel = new LicenseUtilityMainViewModel(MainViewModel.Current);
                manageView.DataContext = manageViewModel;
                // ShowDialog blocks until the license dialog closes, so the token and elevation
                // steps below see whatever license the dialog left behind.
                manageView.ShowDialog();

                // Get the tile service auth token if not Free Edition and not already available.
                if (!MainViewModel.IsFreeEdition && Current.TileServiceAuthToken == null)
                {
                    await Current.GetTileServiceAuthTokenAsync();
                }

                // Download the elevation config file if not already downloaded.
                if (!ElevationDataConfiguration.IsElevationDataValid)
                {
                    await MainViewModel.Current.SettingsViewModel.DownloadElevationDataAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(
                    owner,
                    Resources.Error_AnErrorOccured + " " + ex.Message,
                    Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // Returned on every path, including unavailable cloud services and a shown error, so
            // the result may be null.
            return CurrentLicense;
        }

        /// <summary>
        /// Verifies if cloud services are available.
        /// </summary>
        /// <returns>Returns TRUE if cloud services are available.</returns>
        internal async Task<bool> EnsureCloudSericesAreAvailable()
        {
            try
            {
                // Abort if cloud services aren't available.
                Mouse.OverrideCursor = Cursors.Wait;
                if (!await CloudManager.Current.Ping(true))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // Display a notification in the main window during startup.
                    var mainWindow = MainViewModel.GetMainWindow();
                    // The notice is queued at ApplicationIdle, so it appears once the main window
                    // is idle. Without a main window nothing is shown, but false is still
                    // returned.
                    mainWindow?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        try
                        {
                            MessageDialog.Show(mainWindow, Resources.Error_TheCloudServicesNotAvailable);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"Hinweis auf fehlende Cloud-Dienste konnte nicht angezeigt werden: {ex}", "Error");
                        }
                    }));
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on every path, including exceptions from Ping, which count as unavailable.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Gets or sets the interims license key for steps being proceeded
        /// prior to fully activate the license.
        /// </summary>
        internal string InterimsLicenseKey
        {
            get
            {
                return interimsLicenseKey;
            }
            set
            {
                interimsLicenseKey = value;
            }
        }

        /// <summary>
        /// Gets whether or not an interims license key is present.
        /// </summary>
        internal bool HasInterimsLicenseKey => !string.IsNullOrEmpty(InterimsLicenseKey);

        /// <summary>
        /// Get the license key of the current license if available or of the interims key during registration steps.
        /// </summary>
        /// <returns>Returns the license key or an empty string.</returns>
        public string GetLicenseKey()
        {
            // The current license wins over an interims key; with neither, an empty string is
            // returned.
            if (CurrentLicense == null)
            {
                if (HasInterimsLicenseKey)
                {
                    return InterimsLicenseKey;
                }

                return string.Empty;
            }

            return CurrentLicense.LicenseKey;
        }

        /// <summary>
        /// Gets the number of days remaining.
        /// </summary>
        /// <returns>Returns the number of days or null.</returns>
        public int? GetDaysRemaining()
        {
            if (CurrentLicense != null)
            {
                return CurrentLicense.RemainingDays;
            }

            return null;
        }

        /// <summary>
        /// Add the license from the LicenseOnlineResponse.
        /// </summary>
        /// <param name="result"></param>
        /// <returns>Returns TRUE if the license was added.</returns>
        internal bool AddLicense(LicenseResponse result)
        {
            try
            {
                // Store the license key and the installation date.
                var licenseKey = result.LicenseInfo.LicenseKey;
                // A null result or an unparsable date throws. The exception is swallowed and false
                // is returned with nothing stored.
                var installedAt = DateTime.Parse(result.LicenseInfo.InstalledAt);

                // Try to recalculate the license info data.
                var validDays = LicenseHelper.GetLicenseValidDays(licenseKey);
                // A key whose valid days cannot be decoded is rejected before any state changes.
                if (validDays == null)
                {
                    return false;
                }

                // Store the license for usage during the current session.
                CurrentLicense = new License(licenseKey, installedAt);

                // Store the license key for re-usage after the next restart.
                Settings.Default.CurrentLicenseKey = licenseKey;
                Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Gets the license number as serial number.
        /// License numbers are the decryted version of license keys.
        /// They include an encrypted serial number.
        /// This method returns the decrypted serial number, if possible.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns the serial number or NULL.</returns>
        public int? GetLicenseSerialNumber(string licenseKey)
        {
            return LicenseHelper.GetLicenseSerialNumber(licenseKey);
        }

        /// <summary>
        /// Determines whether the license can still be restored.
        /// </summary>
        /// <param name="licenseKey">The license key</param>
        /// <returns>Returns TRUE if a restore is possible.</returns>
        public bool GetRestorePossible(string licenseKey)
        {
            var createDate = Current.GetLicenseCreateDate(licenseKey);
            var currentValidDays = Current.GetLicenseValidDays(licenseKey);
            var serial = Current.GetLicenseSerialNumber(licenseKey);
            if (createDate != null && currentValidDays != null && serial != null)
            {
                // Calculate the possible expire date.
                var desiredValidDays = Constants.StandardBySerial90 + currentValidDays.Value;
                var expireDate = createDate.Value.AddDays(desiredValidDays);
                if (expireDate > DateTime.Today)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the licensekey is valid.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns TRUE if the license is valid.</returns>
        public bool IsLicenseKeyValid(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return false;
            }
            var serialNumber = LicenseHelper.GetLicenseSerialNumber(licenseKey);
            var createDate = LicenseHelper.GetLicenseCreateDate(licenseKey);
            // Valid days are not needed for a key to count as valid here.
            if (createDate != null && serialNumber != null && serialNumber.Value > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the serial number of the licensekey is valid.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns TRUE if the license is valid.</returns>
        public bool IsSerialNumberValid(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return false;
            }
            var serialNumber = LicenseHelper.GetLicenseSerialNumber(licenseKey);
            // A null or non-positive serial marks the free-edition key; every cloud call below
            // rejects such keys through this check.
            return serialNumber == null || serialNumber.Value <= 0 ? false : true;
        }

        /// <summary>
        /// Determines whether the creation date of the licensekey is valid.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns TRUE if the license is valid.</returns>
        public bool IsCreateDateValid(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return false;
            }
            // Calculate the possible expire date.
            var createDate = LicenseHelper.GetLicenseCreateDate(licenseKey);
            if (createDate != null)
            {
                // Only the creation date counts here, and valid days are ignored. The key passes
                // for StandardBySerial90 days after creation, exclusive of the last day.
                var expireDate = createDate.Value.AddDays(Constants.StandardBySerial90);
                if (expireDate > DateTime.Today)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the number of valid days from the license key.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the number of valid days or NULL.</returns>
        public int? GetLicenseValidDays(string licenseKey)
        {
            return LicenseHelper.GetLicenseValidDays(licenseKey);
        }

        /// <summary>
        /// Gets the creation date of the license key.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the crteation date or NULL.</returns>
        public DateTime? GetLicenseCreateDate(string licenseKey)
        {
            return LicenseHelper.GetLicenseCreateDate(licenseKey);
        }

        /// <summary>
        /// Gets the creation date of the license key caclulated out of the key.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the crteation date or NULL.</returns>
        public string GetLicenseCreateDateString(string licenseKey)
        {
            var createDate = LicenseHelper.GetLicenseCreateDate(licenseKey);
            // Returns null when no creation date can be read from the key.
            return createDate == null ? null : createDate.Value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Gets the upload limit of the license key.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the upload limit or NULL.</returns>
        public int? GetLicenseUploadLimit(string licenseKey)
        {
            return LicenseHelper.GetLicenseUploadLimit(licenseKey);
        }

        /// <summary>
        /// Cleans up license related information.
        /// </summary>
        private void CleanUp()
        {
            // Through the setter this also clears the remembered expiration. User name, email and
            // password stay stored, unlike in RemoveLicenseData.
            CurrentLicense = null;
            Settings.Default.CurrentLicenseKey = null;
            Settings.Default.Save();
        }

        /// <summary>
        /// Adds a user registration to the license store in the cloud server.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="pwh">The PWH(d).</param>
        /// <returns>Returns TRUE if successful.</returns>
        internal async Task<bool> AddUserAsync(string userName, string email, string pwh)
        {
            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo { Name = userName, Email = email, PWH = pwh };
                var request = new UserRequest { Action = UserRequest.ActionEnum.Add, UserInfo = userInfo };
                var result = await PostUserRequestAsync(uri, request);
                // Only a response with HasError gives false, so a null response counts as success
                // here. TryAddUserAsync instead requires the "Success" text.
                return result != null && result.HasError ? false : true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Tries to add a user registration to the license store in the cloud server.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="pwh">The PWH(d).</param>
        /// <returns>Returns TRUE if successful.</returns>
        internal async Task<bool> TryAddUserAsync(string userName, string email, string pwh)
        {
            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo { Name = userName, Email = email, PWH = pwh };
                var request = new UserRequest { Action = UserRequest.ActionEnum.Add, UserInfo = userInfo };
                var result = await PostUserRequestAsync(uri, request);
                // An exact, case-sensitive "Success" is required. Any other text or a null
                // response gives false.
                if (result?.InfoText == "Success")
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Adds a license registration to the license store in the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="pwh">The PWH(d).</param>
        /// <returns>Returns TRUE if successful.</returns>
        internal async Task<bool> AddLicenseToLicenseStoreAsync(string licenseKey, string userName, string email, string pwh, string installedAtOverride = null)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var userInfo = new UserInfo { Name = userName, Email = email, PWH = pwh };
                var licenseInfo = new LicenseInfo {
                    LicenseKey = licenseKey,
                    SHA1 = licenseKey.GetSHA1(),
                    WindowsUserName = Environment.UserName,
                    IPAddress = IPManager.GetLocalIPAddress(),
                    MacAddress = IPManager.GetFirstMacAddress(),
                    Machine = Environment.MachineName,
                    Serial = GetLicenseSerialNumber(licenseKey).Value,
                    ValidDays = GetLicenseValidDays(licenseKey).Value,
                    CreatedAt = GetLicenseCreateDateString(licenseKey),
                    UploadLimit = GetLicenseUploadLimit(licenseKey),
                    InstalledAt = installedAtOverride
                };
                var request = new LicenseRequest {
                    Action = LicenseRequest.ActionEnum.Add,
                    Culture = UiCulture.CurrentCulture?.ISOCode,
                    UserInfo = userInfo,
                    LicenseInfo = licenseInfo
                };
                var result = await PostLicenseRequestAsync(uri, request);
                if (result != null && result.HasError)
                {
                    if (result.HasError)
                    {
                        throw new CloudAccessException(result.Error, result.InfoText);
                    }

                    return false;
                }

                // Add the license to the current instance.
                CurrentLicense = new License(licenseKey, DateTime.Parse(result.LicenseInfo.InstalledAt));

                // Store the license key for re-usage after the next restart.
                Settings.Default.CurrentLicenseKey = licenseKey;
                Settings.Default.Save();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AddLicenseToLicenseStoreAsync failed: " + ex.Message, "Error");
                // Every failure is rethrown after tracing, including the CloudAccessException for
                // server errors.
                throw;
            }
        }

        /// <summary>
        /// Check the license key in by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="pwh">The genrated PWH.</param>
        /// <returns>Returns a LicenseOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<LicenseResponse> CheckLicenseKeyAsync(string licenseKey, string userName, string email, string pwh)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
            var userInfo = new UserInfo { Name = userName, Email = email, PWH = pwh };
            var licenseInfo = new LicenseInfo
            {
                LicenseKey = licenseKey,
                SHA1 = licenseKey.GetSHA1(),
                WindowsUserName = Environment.UserName,
                IPAddress = IPManager.GetLocalIPAddress(),
                MacAddress = IPManager.GetFirstMacAddress(),
                Machine = Environment.MachineName,
                Serial = GetLicenseSerialNumber(licenseKey).Value,
                ValidDays = GetLicenseValidDays(licenseKey).Value,
                CreatedAt = GetLicenseCreateDateString(licenseKey)
            };
            var request = new LicenseRequest
            {
                Action = LicenseRequest.ActionEnum.Check,
                UserInfo = userInfo,
                LicenseInfo = licenseInfo
            };
            var result = await PostLicenseRequestAsync(uri, request);
            // A "PasswordNotValid" error is handed back to the caller as a response; every other
            // server error is thrown. A null response is returned as null.
            if (result != null && result.HasError &&
                (result.HasError && result.Error != "PasswordNotValid"))
            {
                throw new CloudAccessException(result.Error);
            }

            return result;
        }

        /// <summary>
        /// Checks the license key in by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns a LicenseOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<LicenseResponse> CheckLicenseKeyV7Async(string licenseKey)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
            var licenseInfo = new LicenseInfo
            {
                LicenseKey = licenseKey,
                SHA1 = licenseKey.GetSHA1()
            };
            var request = new LicenseRequest
            {
                Action = LicenseRequest.ActionEnum.CheckV7,
                LicenseInfo = licenseInfo
            };

            // Server errors are not turned into exceptions here; the caller has to inspect
            // HasError.
            return await PostLicenseRequestAsync(uri, request);
        }

        /// <summary>
        /// Checks the license key and credentials in by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns a CredentialsResponse instance or NULL in case of a failure.</returns>
        internal async Task<CredentialsResponse> CheckCredentialsAsync(string licenseKey, string userName, string email, string password)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/credentials/");
            var request = new CredentialsRequest
            {
                Action = CredentialsRequest.ActionEnum.Check,
                Culture = CultureInfo.CurrentCulture.Name,
                LICH = licenseKey.GetSHA1(),
                Name = userName,
                Email = email,
                PWH = password.GetSHA1()
            };

            return await PostCredentialsRequestAsync(uri, request);
        }

        /// <summary>
        /// Sends an email with license associated information like license key and user name if available.
        /// </summary>
        /// <param name="email">The target email address for the delivery.</param>
        /// <Param name="licenseKey">The license key if available.</Param>
        /// <returns>Returns a CredentialRespone or NULL in case of an failure.</returns>
        internal async Task<CredentialsResponse> SendLicenseCredentialsByEmailAsync(string email, string licenseKey)
        {
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/credentials/");
            var request = new CredentialsRequest
            {
                Action = CredentialsRequest.ActionEnum.EmailCredentials,
                Culture = UiCulture.CurrentCulture.ISOCode,
                LICH = string.IsNullOrEmpty(licenseKey) ? null : licenseKey.GetSHA1(),
                Email = email
            };

            return await PostCredentialsRequestAsync(uri, request);
        }

        /// <summary>
        /// Sends an email to reset the password.
        /// </summary>
        /// <Param name="licenseKey">The license key.</Param>
        /// <returns>Returns a CredentialRespone or NULL in case of an failure.</returns>
        internal async Task<CredentialsResponse> SendPasswordResetByEmailAsync(string licenseKey)
        {
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/credentials/");
            var request = new CredentialsRequest
            {
                Action = CredentialsRequest.ActionEnum.ResetPassword,
                Culture = UiCulture.CurrentCulture.ISOCode,
                LICH = string.IsNullOrEmpty(licenseKey) ? null : licenseKey.GetSHA1()
            };

            return await PostCredentialsRequestAsync(uri, request);
        }

        /// <summary>
        /// Sends an email to reset the email address.
        /// </summary>
        /// <Param name="licenseKey">The license key.</Param>
        /// <Param name="alternativeEmail">An alternative email address.</Param>
        /// <returns>Returns a CredentialRespone or NULL in case of an failure.</returns>
        internal async Task<CredentialsResponse> SendEmailResetByEmailAsync(string licenseKey, string alternativeEmail)
        {
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/credentials/");
            var request = new CredentialsRequest
            {
                Action = CredentialsRequest.ActionEnum.ResetEmail,
                Culture = UiCulture.CurrentCulture.ISOCode,
                LICH = string.IsNullOrEmpty(licenseKey) ? null : licenseKey.GetSHA1(),
                Email = alternativeEmail
            };

            return await PostCredentialsRequestAsync(uri, request);
        }

        /// <summary>
        /// Reads a credentials by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="name">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns a LicenseOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<LicenseResponse> DownloadCredentialsV7Async(string licenseKey, string name, string email, string password)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
            var licenseInfo = new LicenseInfo { LicenseKey = licenseKey };
            var userInfo = new UserInfo {  Name = name, Email = email, Password = password };
            var request = new LicenseRequest
            {
                Action = LicenseRequest.ActionEnum.Credentials,
                LicenseInfo = licenseInfo,
                UserInfo = userInfo
            };
            var result = await PostLicenseRequestAsync(uri, request);
            if (result != null && result.HasError)
            {
                throw new CloudAccessException(result.Error);
            }

            return result;
        }

        /// <summary>
        /// Reads a user by connecting to the cloud server.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns a UserResponse instance or NULL in case of a failure.</returns>
        internal async Task<UserResponse> CheckUserDataV7Async(string name, string email, string password)
        {
            if (!LicenseUtilityCommon.IsUserNameValid(name) ||
                !LicenseUtilityCommon.IsEmailValid(email) ||
                !LicenseUtilityCommon.IsPasswordValid(password))
            {
                // Invalid local data gives an error response without any network call, so callers
                // can handle it like a server rejection rather than a null.
                return new UserResponse
                {
                    Error = "Invalid user data."
                };
            }
            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
            var userInfo = new UserInfo { Name = name, Email = email, PWH = password.GetSHA1() };
            var request = new UserRequest
            {
                Action = UserRequest.ActionEnum.CheckUserData,
                UserInfo = userInfo
            };
            return await PostUserRequestAsync(uri, request);
        }

        /// <summary>
        /// Gets the registration date by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the license response or NULL in case of a failure.</returns>
        internal async Task<LicenseResponse> GetRegistrationDateAsync(string licenseKey, bool retry = false)
        {
            try
            {
                // Do not proceed if the license key becomes the default license (free edition).
                if (!IsSerialNumberValid(licenseKey))
                {
                    // This throw is inside the try, so an invalid key is caught below and retried
                    // like a network failure before null is returned.
                    throw new LicenseException(LicenseException.ErrorEnum.Invalid);
                }
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var licenseInfo = new LicenseInfo
                {
                    SHA1 = licenseKey.GetSHA1()
                };
                var request = new LicenseRequest
                {
                    Action = LicenseRequest.ActionEnum.RegistrationDate,
                    LicenseInfo = licenseInfo
                };
                var response = await PostLicenseRequestAsync(uri, request);
                if (response != null && response.HasError)
                {
                    // An expired license comes back as an answer, so callers can still read its
                    // data. All other server errors throw and trigger the retry.
                    if (response.Error == "LicenseExpired")
                    {
                        return response;
                    }
                    throw new CloudAccessException(response.Error);
                }

                return response;
            }
            catch (Exception ex)
            {
                // Retry once after an additional delay.
                if (!retry)
                {
                    // One retry after five seconds. With two 30 second client timeouts, a call can
                    // take about 65 seconds before it gives null.
                    await Task.Delay(5000);
                    return await GetRegistrationDateAsync(licenseKey, retry: true);
                }

                Trace.WriteLine($"LicenseManager.GetRegistrationDate failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Update user name by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns a UserOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<UserResponse> UpdateUserNameAsync(string licenseKey, string userName, string email, string password)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            
            // Only the serial check above reaches the caller as an exception; every other failure
            // below gives null.
            try
            {
                // Check the account credentialds first.
                var response = await ReadUserAsync(licenseKey);
                // The stored record is found by license hash, and password is compared with its
                // PWH as given, so the caller passes the hash.
                if (response == null || response.UserInfo == null ||
                    response.UserInfo.Email != email || response.UserInfo.PWH != password)
                {
                    return null;
                }
                
                // Credentals seem to be ok: update the user name now.
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo {
                    Name = userName,
                    Email = email,
                    PWH = password,
                    License = licenseKey.GetSHA1()
                };
                var request = new UserRequest
                {
                    Action = UserRequest.ActionEnum.UpdateUserName,
                    UserInfo = userInfo
                };
                return await PostUserRequestAsync(uri, request);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Update email by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns a UserOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<UserResponse> UpdateEmailAsync(string licenseKey, string userName, string email, string password)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            try
            {
                // Check the account credentialds first.
                var response = await ReadUserAsync(licenseKey);
                // Name and PWH must match the stored record before the new email is sent.
                if (response == null || response.UserInfo.Name != userName || response.UserInfo.PWH != password)
                {
                    return null;
                }

                // Credentals seem to be ok: update the email now.
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo {
                    Name = userName,
                    Email = email,
                    PWH = password,
                    License = licenseKey.GetSHA1()
                };
                var request = new UserRequest
                {
                    Action = UserRequest.ActionEnum.UpdateEmail,
                    UserInfo = userInfo
                };
                return await PostUserRequestAsync(uri, request);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Update password by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns a UserResponse instance or NULL in case of a failure.</returns>
        internal async Task<UserResponse> UpdatePasswordAsync(string licenseKey, string userName, string email, string password)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            try
            {
                // Check the account credentialds first.
                var response = await ReadUserAsync(licenseKey);
                // Name and email must match the stored record; password here is the new value to
                // store.
                if (response == null || response.UserInfo == null || response.UserInfo.Name != userName || response.UserInfo.Email != email)
                {
                    return null;
                }

                // Credentals seem to be ok: update the password now.
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo {
                    Name = userName,
                    Email = email,
                    PWH = password,
                    License = licenseKey.GetSHA1()
                };
                var request = new UserRequest
                {
                    Action = UserRequest.ActionEnum.UpdatePassword,
                    UserInfo = userInfo
                };

                return await PostUserRequestAsync(uri, request);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Downloads user with license.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns a UserOnlineRespoonse instance or NULL in case of a failure.</returns>
        private async Task<UserResponse> ReadUserAsync(string licenseKey)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            try
            {
                // The user is looked up by license hash alone.
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/user/");
                var userInfo = new UserInfo {
                    License = licenseKey.GetSHA1()
                };
                var request = new UserRequest
                {
                    Action = UserRequest.ActionEnum.Read,
                    UserInfo = userInfo
                };
                return await PostUserRequestAsync(uri, request);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Delete license by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns a LicenseOnlineRespoonse instance or NULL in case of a failure.</returns>
        internal async Task<LicenseResponse> DeleteLicenseAsync(string licenseKey)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }
            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var licenseInfo = new LicenseInfo
                {
                    LicenseKey = licenseKey,
                    SHA1 = licenseKey.GetSHA1()
                };
                var request = new LicenseRequest
                {
                    Action = LicenseRequest.ActionEnum.Delete,
                    LicenseInfo = licenseInfo
                };
                // Server errors inside the response are returned, not thrown; any exception gives
                // null.
                return await PostLicenseRequestAsync(uri, request);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Tries to delete license by connecting to the cloud server.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>Returns TRUE if successful.</returns>
        internal async Task<bool> TryDeleteLicenseAsync(string licenseKey)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var licenseInfo = new LicenseInfo
                {
                    LicenseKey = licenseKey,
                    SHA1 = licenseKey.GetSHA1()
                };
                var request = new LicenseRequest
                {
                    Action = LicenseRequest.ActionEnum.Delete,
                    LicenseInfo = licenseInfo
                };
                var result = await PostLicenseRequestAsync(uri, request);
                // Only an exact "Success" text counts as deleted.
                if (result?.InfoText == "Success")
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Tries to delete a user from the cloud server.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="email">The email.</param>
        /// <param name="pwh">The PWH(d).</param>
        /// <returns>Returns TRUE if successful otherwise FALSE.</returns>
        internal async Task<bool> TryDeleteUserAsnyc(string username, string email, string pwh)
        {
            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var userInfo = new UserInfo
                {
                    Name = username,
                    Email = email,
                    PWH = pwh
                };
                var request = new UserRequest
                {
                    Action = UserRequest.ActionEnum.Delete,
                    UserInfo = userInfo
                };
                var result = await PostUserRequestAsync(uri, request);
                if (result?.InfoText == "Success")
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Delivers a login/open notification to the cloud server, including client data.
        /// </summary>
        public async Task<bool> Login()
        {
            try
            {
                // Abort if cloud services aren't available.
                if (!await CloudManager.Current.Ping(true))
                {
                    return false;
                }

                // Report login usage.
                var licenseKey = GetLicenseKey();
                if (!string.IsNullOrEmpty(licenseKey))
                {
                    // Usage is reported before the key's serial is checked, so it is sent even for
                    // a key that is then rejected.
                    await ReportUsage(UsageRequest.ActionEnum.ApplicationStart);

                    // Do not proceed if the license key becomes the default license (free edition).
                    if (!IsSerialNumberValid(licenseKey))
                    {
                        // This LicenseException is traced and rethrown below; all other failures
                        // give false.
                        throw new LicenseException(LicenseException.ErrorEnum.Invalid);
                    }
                }
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
                var licenseInfo = new LicenseInfo
                {
                    SHA1 = licenseKey?.GetSHA1(),
                    WindowsUserName = Environment.UserName,
                    IPAddress = IPManager.GetLocalIPAddress(),
                    MacAddress = IPManager.GetFirstMacAddress(),
                    Machine = Environment.MachineName,
                    TDVersion = VersionHelper.GetDisplayTextWightAppPrefix()
                };
                var request = new LicenseRequest
                {
                    Action = LicenseRequest.ActionEnum.Login,
                    LicenseInfo = licenseInfo
                };
                // The response is not inspected, so true only means the post completed.
                await PostLicenseRequestAsync(uri, request);
                return true;
            }
            catch (LicenseException ex)
            {
                Trace.WriteLine("Failed to verify the license: " + ex.Message, "Error");
                throw ex;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Login failed: " + ex.Message, "Error");
            }

            return false;
        }

        /// <summary>
        /// Delivers a report notification to the cloud server, including client data.
        /// </summary>
        public async Task<bool> ReportUsage(UsageRequest.ActionEnum action)
        {
            try
            {
                var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/usage/");
                var licenseInfo = new LicenseInfo
                {
                    WindowsUserName = Environment.UserName,
                    IPAddress = IPManager.GetLocalIPAddress(),
                    MacAddress = IPManager.GetFirstMacAddress(),
                    Machine = Environment.MachineName,
                    TDVersion = VersionHelper.GetDisplayTextWightAppPrefix()
                };
                var request = new UsageRequest
                {
                    Action = action,
                    LicenseInfo = licenseInfo,
                };
                // The response is not inspected; any exception gives false.
                await PostUsageRequestAsync(uri, request);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Restores the license by connection to the cloud server.
        /// </summary>
        /// <returns>Returns a LicenseOnlineRespoonse instance or NULL in case of a failure.</returns>
        public async Task<LicenseResponse> RestoreLicenseAsync(string licenseKey, string userName, string email, string pwh)
        {
            // Do not proceed if the license key becomes the default license (free edition).
            if (!IsSerialNumberValid(licenseKey))
            {
                throw new LicenseException(LicenseException.ErrorEnum.Invalid);
            }

            var uri = new Uri(MainViewModel.CloudBaseUrl + @"api/license/");
            var userInfo = new UserInfo
            {
                Name = userName,
                Email = email,
                PWH = pwh
            };
            var licenseInfo = new LicenseInfo
            {
                LicenseKey = licenseKey,
                SHA1 = licenseKey.GetSHA1(),
                WindowsUserName = Environment.UserName,
                IPAddress = IPManager.GetLocalIPAddress(),
                MacAddress = IPManager.GetFirstMacAddress(),
                Machine = Environment.MachineName,
                Serial = GetLicenseSerialNumber(licenseKey).Value,
                ValidDays = GetLicenseValidDays(licenseKey).Value,
                CreatedAt = GetLicenseCreateDateString(licenseKey),
            };
            var request = new LicenseRequest
            {
                Action = LicenseRequest.ActionEnum.Restore,
                UserInfo = userInfo,
                LicenseInfo = licenseInfo
            };
            var result = await PostLicenseRequestAsync(uri, request);
            // Server errors become CloudAccessException, and every exception in this method
            // reaches the caller.
            if (result.HasError)
            {
                throw new CloudAccessException(result.Error);
            }

            return result;
        }

        /// <summary>
        /// Posts an user request to the cloud server and receives the response.
        /// </summary>
        /// <param name="uri">The request uri.</param>
        /// <param name="request">The request object.</param>
        /// <returns>Returns the response object or NULL.</returns>
        private async Task<UserResponse> PostUserRequestAsync(Uri uri, UserRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                // The request is first turned into JSON text by Newtonsoft, and PostAsJsonAsync
                // then encodes that text as a JSON string. The body is therefore a quoted, escaped
                // JSON document, not a JSON object. The response is read with
                // DataContractJsonSerializer whatever the HTTP status. A timeout after 30 seconds
                // or an unreadable body reaches the caller as an exception.
                var response = await client.PostAsJsonAsync<string>(uri, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var serializer = new DataContractJsonSerializer(typeof(UserResponse));
                    var result = serializer.ReadObject(stream) as UserResponse;
                    return result;
                }
            }
        }

        /// <summary>
        /// Posts a license request to the cloud server and receives the response.
        /// </summary>
        /// <param name="uri">The request uri.</param>
        /// <param name="request">The request object.</param>
        /// <returns>Returns the response object or NULL.</returns>
        private async Task<LicenseResponse> PostLicenseRequestAsync(Uri uri, LicenseRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                // Same double encoding as for user requests: the server receives a JSON string
                // that holds the serialized LicenseRequest. Every license call in this class goes
                // through here, so a change to the encoding affects all of them at once.
                var response = await client.PostAsJsonAsync<string>(uri, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var serializer = new DataContractJsonSerializer(typeof(LicenseResponse));
                    var result = serializer.ReadObject(stream) as LicenseResponse;
                    return result;
                }
            }
        }

        /// <summary>
        /// Posts a report request to the cloud server and receives the response.
        /// </summary>
        /// <param name="uri">The request uri.</param>
        /// <param name="request">The request object.</param>
        /// <returns>Returns the response object or NULL.</returns>
        private async Task<UsageResponse> PostUsageRequestAsync(Uri uri, UsageRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                // Same double encoding as the other Post methods. Callers in this class only await
                // the response and never read it.
                var response = await client.PostAsJsonAsync<string>(uri, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var serializer = new DataContractJsonSerializer(typeof(UsageResponse));
                    var result = serializer.ReadObject(stream) as UsageResponse;
                    return result;
                }
            }
        }

        /// <summary>
        /// Posts a credentials request to the cloud server and receives the response.
        /// </summary>
        /// <param name="uri">The request uri.</param>
        /// <param name="request">The request object.</param>
        /// <returns>Returns the response object or NULL.</returns>
        private async Task<CredentialsResponse> PostCredentialsRequestAsync(Uri uri, CredentialsRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                // Same double encoding as the other Post methods. The 30 second timeout applies to
                // each call separately, since every call creates its own HttpClient.
                var response = await client.PostAsJsonAsync<string>(uri, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    var serializer = new DataContractJsonSerializer(typeof(CredentialsResponse));
                    var result = serializer.ReadObject(stream) as CredentialsResponse;
                    return result;
                }
            }
        }

        /// <summary>
        /// Checks if the current version is the free edition and if a credit may be burned.
        /// </summary>
        /// <returns>Returns TRUE if the free edition is installed otherwise FALSE.</returns>
        internal bool CheckFreeEditionAndCredits()
        {
            try
            {
                // Returns true whenever the free edition is active, whether or not a credit was
                // burned, and also on any exception. It returns false only with a valid license.
                if (IsFreeEdition)
                {
                    // Check the presence of a credit.
                    if (CreditsManager.Current.HasCredits)
                    {
                        // Burn a credit.
                        CreditsManager.Current.Burn((int)CreditsManager.CreditType.Login);

                        // Show credit burned message.
                        MainViewModel.Current.ShowInteractionNotification(
                            Resources.Text_FreeEdition,
                            Resources.Text_CreditBurned,
                            $"{Resources.Text_Remaining}: {CreditsManager.Current.GetCredits()}");

                        // Show credit burned.
                        return true;
                    }
                    else
                    {
                        // Show notification: credit limit reached.
                        MainViewModel.Current.ShowInteractionNotification(Resources.Text_FreeEdition, Resources.Text_FunctionNotAvailable, Resources.Hint_PleaseBuyAProLicense);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CheckFreeEditionAndCredits failed: {ex}", "Error");
            }

            return true;
        }

        /// <summary>
        /// Gets the license info text.
        /// </summary>
        internal string GetLicenseInfoText()
        {
            try
            {
                // The text is cached. It is rebuilt only after a call finds no remaining days, or
                // after RemoveLicenseData clears it.
                if (!HasDaysRemaining)
                {
                    LicenseInfoText = null;
                    return null;
                }
                else if (HasLicenseInfoText)
                {
                    return LicenseInfoText;
                }
                else
                {
                    if (DaysRemaining > 0)
                    {
                        // For example, "<registered text>: <short date> - <remaining text>: 12",
                        // with the date in the current culture's short format. A missing
                        // RegisteredAt throws and is caught below.
                        LicenseInfoText = $"{Resources.Text_LicenseRegisteredAt}: {RegisteredAt.Value.ToShortDateString()} - {Resources.Text_RemainingDays}: {DaysRemaining}";
                    }
                    else
                    {
                        LicenseInfoText = Resources.Text_LicenseRegisteredAt + ": " + RegisteredAt.Value.ToShortDateString() + " - " + Resources.Text_LicenseHasExpired;
                    }
                }
            }
            catch (Exception ex)
            {
                LicenseInfoText = null;
                Trace.WriteLine("LicenseManager.GetLicenseInfoText failed: Error: " + ex.Message, "Error");
            }

            return LicenseInfoText;
        }

        /// <summary>
        /// Checks the registration date by connecting to the cloud server.
        /// </summary>
        /// <returns>Returns the creation date or NULL in case of a failure.</returns>
        private async Task<DateTime?> CheckRegistrationDate(string licenseKey)
        {
            try
            {
                var result = await LicenseManager.Current.GetRegistrationDateAsync(licenseKey);
                // Only a "Success" response with a parsable install date gives a value; TryParse
                // uses the current culture.
                if (result != null && result.HasInfoText && result.InfoText == "Success")
                {
                    if (string.IsNullOrEmpty(result.LicenseInfo?.InstalledAt))
                    {
                        // This is the illegal state but it is only needed to consinder in rare cases.
                        return null;
                    }
                    if (DateTime.TryParse(result.LicenseInfo?.InstalledAt, out var installedAt))
                    {
                        return installedAt;
                    }
                }
                else if (result != null && result.HasError)
                {
                    return null;
                }
            }
            catch (CloudAccessException ex)
            {
                Trace.WriteLine("LicenseManager.CheckRegistrationDate failed: " + ex.MessageEx, "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseManager.CheckRegistrationDate failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Commits the interims registration steps made locally by implemnting the current license.
        /// </summary>
        internal void CommitInterimsLicense()
        {
            if (HasInterimsLicenseKey)
            {
                try
                {
                    // Create the current license based on the interims license key.
                    CurrentLicense = new License(InterimsLicenseKey, DateTime.Now);

                    // Add license key.
                    Settings.Default.CurrentLicenseKey = InterimsLicenseKey;
                    Settings.Default.Save();

                    // The interims license key isn't needed anymore.
                    InterimsLicenseKey = null;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"LicenseManager.CommitInterimsLicense failed: {ex}", "Error");
                }
            }
        }

        /// <summary>
        /// Activates a paid license while using Free Edition previously be restoring an available license.
        /// </summary>
        /// <param name="windows">The parent window.</param>
        /// <param name="licenseKey">The license key to activate.</param>
        /// <param name="userName">The user name of the license.</param>
        /// <param name="email">The email of the license user.</param>
        /// <param name="password">The login password of the license user.</param>
        /// <returns>Returns TRUE for success otherwise FALSE.</returns>
        internal async Task<bool> ActivateLicense(Window windows, string licenseKey, string userName, string email, string password)
        {
            var success = false;

            try
            {
                // Show progress info.
                ProgressInfoManager.Current.Open(windows, 0, 3, 1, Resources.Tooltip_RestoreLicense, null, "ActivateLicense");
                Thread.Sleep(1000);
                ProgressInfoManager.Current.ReportProgress(Resources.Progress_RegisterLicense, "ActivateLicense");

                // Restore the license.
                var result = await LicenseManager.Current.RestoreLicenseAsync(licenseKey, userName, email, password.GetSHA1());

                // Close progress info.
                Thread.Sleep(500);
                ProgressInfoManager.Current.Close(forceClose: false, "ActivateLicense");

                // Success needs the "Success" text and positive remaining days. An expired license
                // gets a details message instead.
                if (result != null && result.HasInfoText && result.InfoText == "Success")
                {
                    // Remember that the license is successfully activated.
                    if (result.LicenseInfo.RemainingDays > 0)
                    {
                        // Add the license to the current instance.
                        LicenseManager.Current.AddLicense(result);

                        // Send license key change message for Free Edition features refresh.
                        Messenger.Default.Send(new LicenseKeyChangedMessage(LicenseManager.Current.IsFreeEdition));

                        MessageBoxEx.Show(
                            windows,
                            Resources.Text_RestoreLicenseSuccess +
                                $"\n{Resources.Text_RemainingDays}: {result.LicenseInfo.RemainingDays}",
                            Resources.Text_Success,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        success = true;

                        // Remove the interims license key.
                        InterimsLicenseKey = null;
                    }
                    else
                    {
                        var message = new StringBuilder(Resources.Text_RestoringThisLicenseFailed);
                        message.AppendLine($"{Resources.Text_LicenseNumber}: {result.LicenseInfo.Serial}");
                        message.AppendLine($"{Resources.Text_NumberOfDays}: {result.LicenseInfo.ValidDays}");
                        message.AppendLine(Resources.Text_InstalledAt + ": " + result.LicenseInfo.InstalledAt);
                        message.AppendLine(Resources.Text_StatusExpired ?? "");
                        MessageBoxEx.Show(
                            windows,
                            message.ToString(),
                            Resources.Text_Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBoxEx.Show(
                        windows,
                        Resources.Hint_RestoreLicenseFailed,
                        Resources.Text_Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            catch (CloudAccessException ex)
            {
                ProgressInfoManager.Current.Close(forceClose: false, "ActivateLicense");
                MessageBoxEx.Show(
                    windows,
                    ex.MessageEx,
                    Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(forceClose: false, "ActivateLicense");
                MessageBoxEx.Show(
                    windows,
                    ex.Message,
                    Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // Close progress info.
                ProgressInfoManager.Current.Close(forceClose: false, "ActivateLicense");
            }

            return success;
        }

        /// <summary>
        /// Deliveres the Fee Edition license key for being stored in the local store to map to the cloud user.
        /// The licence key is used to get the Free Edition account downnloaded from cloud server.
        /// </summary>
        /// <returns>Returns the license or NULL.</returns>
        internal string GetFreeCloudLicense()
        {
            try
            {
                // Key and IV are fixed, so the same Windows user, first MAC address and machine
                // name always give the same hex string across runs. If the MAC address is null or
                // not 12 hex digits, MacToUInt64 throws and this method returns null.
                var licenseNumber = MacToUInt64(IPManager.GetFirstMacAddress());
                var text = $"{Environment.UserName} - {IPManager.GetFirstMacAddress()} - {Environment.MachineName} - Dorsatia - Free Edition - Number:{licenseNumber}";
                var licenseKeyBytes = GetBytes(text);
                return ByteArrayToString(licenseKeyBytes);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Encrypts the token for the license.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        private static byte[] GetBytes(string plainText)
        {
            string Key = "<AES_KEY_HEX_PLACEHOLDER>";
            string IV = "<AES_IV_HEX_PLACEHOLDER>";

            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");

            byte[] encrypted;
            // Create a new AesCryptoServiceProvider
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = StringToByteArray(Key);
                aesAlg.IV = StringToByteArray(IV);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs only after the StreamWriter has been disposed. Disposing it
                        // closes the CryptoStream, which writes the final padded block; calling
                        // ToArray earlier would miss that block. With the provider's default PKCS7
                        // padding, the output is the next multiple of 16 above the UTF-8 byte
                        // count. For example, 50 bytes of text give 64 bytes, which
                        // ByteArrayToString turns into 128 hex characters.
                        return encrypted = msEncrypt.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Cinverts the array into a string with hex values.
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        private static string ByteArrayToString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            // BitConverter writes uppercase pairs joined by '-'. For example, { 0x0A, 0xFF } gives
            // "0A-FF", which becomes "0AFF" here.
            return hex.Replace("-", "");
        }

        /// <summary>
        /// Gets the array built out of the string with hex values.
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private static byte[] StringToByteArray(String hex)
        {
            // Empty or odd-length input returns null instead of throwing. Each two hex characters
            // become one byte, so "0AFF" gives { 0x0A, 0xFF }. A non-hex pair throws
            // FormatException.
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            {
                return null;
            }
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Converts the MAC address to UInt64 where it is returned.
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static ulong MacToUInt64(string mac)
        {
            if (mac == null)
            {
                throw new ArgumentNullException(nameof(mac));
            }

            // Remove dashes and colons from the string.
            var processedString = mac.Replace(":", "").Replace("-", "");
            // After ':' and '-' are removed, exactly 12 characters must remain. Other separators
            // such as '.' or spaces fail here. Non-hex characters throw FormatException from
            // Convert.ToByte below.
            if (processedString.Length != 12)
            {
                throw new ArgumentException("Invalid MAC address", nameof(mac));
            }

            var parts = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                string part = processedString.Substring(i * 2, 2);
                parts[i] = Convert.ToByte(part, 16);
            }

            ulong result = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                // Bytes are shifted in from the right, so the first hex pair becomes the most
                // significant of the six bytes. For example, pairs 01 02 03 04 05 06 give
                // 0x010203040506. Only the low 48 bits of the result are ever set.
                result = (result << 8) | parts[i];
            }

            return result;
        }

        /// <summary>
        /// Gets the auth token to use for tile services.
        /// </summary>
        internal string TileServiceAuthToken { get; private set; }

        /// <summary>
        /// Gets the auth token to use for tile services, built from the current license.
        /// </summary>
        /// <returns>Returns the token or NULL.</returns>
        internal async Task<string> GetTileServiceAuthTokenAsync(bool retry = false)
        {
            try
            {
                // Without a valid current license this returns null right away, with no retry.
                if (CurrentLicense?.IsValid != true)
                {
                    return null;
                }
                // Return cached token, if available.
                if (!string.IsNullOrEmpty(TileServiceAuthToken))
                {
                    return TileServiceAuthToken;
                }

                // The expiry is the install date plus ValidDays, written as eight digits in
                // yyyyMMdd form. For example, serial 1234 with 30 valid days gives "1234|<the date
                // 30 days after install>|<64 hex characters>".
                var expirationDate = CurrentLicense.InstallDate.AddDays((double)CurrentLicense.ValidDays).ToString("yyyyMMdd");
                var data = $"{CurrentLicense.SerialNumber}|{expirationDate}";
                var hmac = ComputeHmacHex(CurrentLicense.LicenseKey, data);

                TileServiceAuthToken = $"{CurrentLicense.SerialNumber}|{expirationDate}|{hmac}";
                return TileServiceAuthToken;
            }
            catch (Exception ex)
            {
                // Retry once after an additional delay.
                if (!retry)
                {
                    // Any exception while building the token leads to one more attempt after five
                    // seconds. A second failure is traced and gives null.
                    await Task.Delay(5000);
                    return await GetTileServiceAuthTokenAsync(retry: true);
                }

                Trace.WriteLine($"LicenseManager.GetTileServiceAuthToken failed: {ex}", "Error");
            }

            return null;
        }

        private string ComputeHmacHex(string licenseKeyHex, string data)
        {
            // The license key is read as hex, two characters per byte. With an odd length the last
            // character is dropped. A non-hex pair throws, and the caller's catch turns that into
            // one delayed retry.
            using (var hmac = new HMACSHA256(Enumerable.Range(0, licenseKeyHex.Length / 2).Select(i => Convert.ToByte(licenseKeyHex.Substring(i * 2, 2), 16)).ToArray()))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
                var sb = new StringBuilder(hash.Length * 2);
                // Lowercase hex with two characters per byte, so the 32-byte SHA-256 result always
                // gives 64 characters.
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Remove the license data from the memory and the file storage.
        /// </summary>
        internal void RemoveLicenseData()
        {
            try
            {
                LicenseInfoText = null;
                // Through the setter this also clears the remembered expiration. Together with the
                // cleared key, the offline probe gives false at the next start.
                CurrentLicense = null;
                Settings.Default.CurrentLicenseKey = null;
                Settings.Default.UserName = null;
                Settings.Default.Email = null;
                Settings.Default.Password = null;
                Settings.Default.Save();

                // Send license key change message for Free Edition features refresh.
                Messenger.Default.Send(new LicenseKeyChangedMessage(IsFreeEdition));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LicenseManager.RemoveLicenseData failed: {ex}", "Error");
            }
        }
    }
}
