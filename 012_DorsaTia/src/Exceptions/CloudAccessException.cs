/*
 * Wraps a cloud-access failure message and maps three exact message strings to flags, then to
 * localized text. The one-argument constructor sets each flag by exact, case-sensitive comparison,
 * so "invalid" sets none of them; the two-argument constructor chains to it and adds InfoText.
 */
using System;
using DorsaTia.Properties;

namespace DorsaTia.Exceptions
{
    public class CloudAccessException : Exception
    {
        public CloudAccessException(string message)
            : base(message)
        {
            this.IsInvalid = message == "Invalid";
            this.IsUploadLimitExceeded = message == "UploadLimitExceeded";
            this.IsUnauthorized = message == "Unauthorized";
        }

        public CloudAccessException(string message, string infoText)
            : this(message)
        {
            this.InfoText = infoText;
        }

        public bool IsInvalid { get; set; }
        public string InfoText { get; set; }
        public bool IsUploadLimitExceeded { get; set; }
        public bool IsUnauthorized { get; set; }

        /// <summary>
        /// Flags are checked in a fixed order, so Invalid wins over UploadLimitExceeded and
        /// Unauthorized; with no flag set, the raw Message is returned.
        /// </summary>
        public string MessageEx
        {
            get
            {
                if (this.IsInvalid)
                {
                    return Resources.Exception_LicenseInvalid;
                }

                if (this.IsUploadLimitExceeded)
                {
                    return Resources.Exception_UploadLimitExceeded;
                }

                if (this.IsUnauthorized)
                {
                    return Resources.Exception_Unauthorized;
                }

                return this.Message;
            }
        }
    }
}
