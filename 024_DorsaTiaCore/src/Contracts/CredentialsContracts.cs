/*
 * Request and response shapes for credential actions: checking, emailing credentials, and
 * resetting a password or email. The response mixes license fields (key, serial, dates, day
 * counts) with user validity flags. Most of these are nullable, so null can stand apart from false
 * or zero.
 */
namespace DorsaTia.Core.Contracts
{
    public class CredentialsRequest
    {
        public enum ActionEnum
        {
            /// <summary>
            /// Zero is the default, so an Action that was never set reads as Undefined.
            /// </summary>
            Undefined = 0,
            Check,
            EmailCredentials,
            ResetPassword,
            ResetEmail,
        }
        public ActionEnum Action { get; set; }
        public string LICH { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PWH { get; set; }
        public string Culture { get; set; }
        public CredentialsRequest()
        {
        }
    }
    public class CredentialsResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        /// <summary>
        /// Null, true and false are three separate states for each of these flags; the Has
        /// properties treat a null string and an empty string alike.
        /// </summary>
        public bool? IsLicenseKeyValid { get; set; }
        public int? Serial { get; set; }
        public string CreatedAt { get; set; }
        public string InstalledAt { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>
        /// Unlike UploadLimit and RemainingDays, ValidDays is not nullable, so it reads 0 when not
        /// set.
        /// </summary>
        public int ValidDays { get; set; }
        public int? UploadLimit { get; set; }
        public int? RemainingDays { get; set; }
        public string LicenseDetails { get; set; }
        public bool HasLicenseDetails => !string.IsNullOrEmpty(LicenseDetails);
        public bool? IsUserValid { get; set; }
        public bool? IsNameValid { get; set; }
        public bool? IsEmailValid { get; set; }
        public bool? IsPasswordValid { get; set; }
        public string UserDetails { get; set; }
        public bool HasUserDetails => !string.IsNullOrEmpty(UserDetails);
        public CredentialsResponse()
        {
        }
    }
}
