/*
 * Reply to a CredentialsRequest, carrying info or error text, license figures and user and license
 * details. The Has* properties are true only for non-empty strings, so an empty string counts as
 * absent.
 */
using System;
namespace DorsaTia.Contracts
{
    public class CredentialsResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);

        /// <summary>
        /// These nullable flags keep "not set" apart from false; a caller must check HasValue
        /// before reading Value, or compare with true.
        /// </summary>
        public bool? IsLicenseKeyValid { get; set; }
        public int? Serial { get; set; }
        public string CreatedAt { get; set; }
        public string InstalledAt { get; set; }
        public string LicenseKey { get; set; }
        public int ValidDays { get; set; }
        public int? UploadLimit { get; set; }
        public int? RemainingDays { get; set; }
        public string LicenseDetails { get; set; }
        public bool HasLicenseDetails => !String.IsNullOrEmpty(LicenseDetails);
        public bool? IsUserValid { get; set; }
        public bool? IsNameValid { get; set; }
        public bool? IsEmailValid { get; set; }
        public bool? IsPasswordValid { get; set; }

        public string UserDetails { get; set; }
        public bool HasUserDetails => !String.IsNullOrEmpty(UserDetails);
    }
}
