/*
 * License record exchanged in license and usage requests. Remaining days are worked out from
 * InstalledAt and ValidDays each time they are read, and IsValid and HasExpired are derived from
 * that figure.
 */
using System;

namespace DorsaTia.Contracts
{
    public class LicenseInfo
    {
        public int Serial { get; set; }
        public string CreatedAt { get; set; }
        public string InstalledAt { get; set; }

        public string LicenseKey { get; set; }
        public string SHA1 { get; set; }
        public string WindowsUserName { get; set; }
        public string Machine { get; set; }
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public string TDVersion { get; set; }
        public int ValidDays { get; set; }
        public int? UploadLimit { get; set; }
        public int? RemainingDays
        {
            get
            {
                // An empty InstalledAt gives null, which makes both IsValid and HasExpired false.
                // A non-empty value that DateTime.Parse cannot read throws FormatException.
                if (!String.IsNullOrEmpty(InstalledAt))
                {
                    DateTime installedAtDate = DateTime.Parse(InstalledAt);

                    // The cast truncates fractional days. Example: ValidDays 30, installed 10.5
                    // days before today's midnight: (int)10.5 = 10, so 30 − 10 = 20 remain.
                    return ValidDays - (int)(DateTime.Today - installedAtDate).TotalDays;
                }

                return null;
            }
        }

        public bool? IsValid
        {
            get
            {
                // Declared bool?, but the expression is a plain bool, so this is never null.
                return RemainingDays.HasValue && RemainingDays.Value > 0;
            }
        }

        public bool? HasExpired
        {
            get
            {
                // Zero remaining days counts as expired, so exactly one of IsValid and HasExpired
                // is true whenever RemainingDays has a value.
                return RemainingDays.HasValue && RemainingDays.Value <= 0;
            }
        }
    }
}
