/*
 * Carries a license failure as an ErrorEnum value; the base Message is that value's name, for
 * example "Expired".
 */
using System;

namespace DorsaTia.Exceptions
{
    public class LicenseException : Exception
    {
        public enum ErrorEnum
        {
            Undefined,
            Invalid,
            Expired,
            Blacklisted,
        }

        public ErrorEnum Error { get; }

        public LicenseException(ErrorEnum error)
            : base(error.ToString())
        {
            this.Error = error;
        }
    }
}
