/*
 * Reply to a LicenseRequest, carrying error or info text and the resulting LicenseInfo and
 * UserInfo.
 */
using System;

namespace DorsaTia.Contracts
{
    public class LicenseResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);

        public LicenseInfo LicenseInfo { get; set; }
        public UserInfo UserInfo { get; set; }
    }
}
