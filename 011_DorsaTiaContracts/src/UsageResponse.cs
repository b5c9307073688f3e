/*
 * Reply to a usage report: info or error text plus the LicenseInfo and UserInfo returned.
 */
using System;
namespace DorsaTia.Contracts
{
    public class UsageResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);

        public LicenseInfo LicenseInfo { get; set; }
        public UserInfo UserInfo { get; set; }
    }
}
