using System;
using System.IO;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    /// <summary>
    /// License lasting a number of days counted from the install date.
    /// </summary>
    public class License
    {
        public DateTime InstallDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// Default also applies when the object is created without this constructor.
        /// </summary>
        public int UploadLimit { get; set; } = 100;

        public License(string licenseKey, DateTime installDate)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                throw new ArgumentException("License key cannot be null or empty.", nameof(licenseKey));
            }

            if (installDate == default(DateTime))
            {
                throw new ArgumentException("Install date must be a valid date.", nameof(installDate));
            }

            LicenseKey = licenseKey;
            UploadLimit = 100;
            // determine how many days the license is valide based on the license key (for later extension)

            var validDays = LicenseHelper.GetLicenseValidDays(licenseKey);
            if (validDays == null)
            {
                throw new InvalidDataException("Invalid license key: valid days could not be determined.");
            }
            
            // install date based on install date, so it does NOT use the extract date from the license key
            InstallDate     = installDate;
            // For example, install on the 1st with 30 valid days expires on the 31st.
            ExpirationDate  = InstallDate.AddDays((int)validDays);
        }

        public override string ToString()
        {
            // Eight-digit install date, eight-digit expiration date, then the key, with no
            // separators.
            return $"{InstallDate.ToString("yyyyMMdd")}{ExpirationDate.ToString("yyyyMMdd")}{LicenseKey}";
        }

        public string ToBase64String()
        {
            return this.ToString().ToBase64String();
        }

        /// <summary>
        /// Remaining days
        /// </summary>
        public int RemainingDays
        {
            get
            {
                // Truncated toward zero; with the expiration date today the result is 0 and
                // IsValid is false.
                var span = ExpirationDate - DateTime.Today;
                return (int)span.TotalDays;
            }
        }

        /// <summary>
        /// Valid days of a license
        /// </summary>
        public int? ValidDays
        {
            get
            {
                // Computed from the key on each access rather than from the stored dates.
                return LicenseHelper.GetLicenseValidDays(LicenseKey);
            }
        }

        public DateTime? CreateDate
        {
            get
            {
                return LicenseHelper.GetLicenseCreateDate(LicenseKey);
            }
        }

        /// <summary>
        /// Serial number of a license
        /// </summary>
        public int? SerialNumber
        {
            get
            {
                return LicenseHelper.GetLicenseSerialNumber(LicenseKey);
            }
        }

        /// <summary>
        /// True if there are remaining days
        /// </summary>
        public bool IsValid
        {
            get
            {
                return RemainingDays > 0;
            }
        }
    }
}
