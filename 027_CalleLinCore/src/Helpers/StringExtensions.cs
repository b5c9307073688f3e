using System;
using System.Text;

namespace CalleLin.Core.Helpers
{
    public static class StringExtensions
    {

        /// <summary>
        /// Encodes the specified string as UTF-8 bytes and converts them to a base-64 string.
        /// </summary>
        /// <returns>The base-64 representation of the input</returns>
        public static string ToBase64String(this string input)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(plainTextBytes);

        }


        /// <summary>
        /// Convert a base-64 string to an equivalent 8-bit unsigned integer array and convert that to a UTF-8 string
        /// </summary>
        public static string FromBase64String(this string base64)
        {
            var b = Convert.FromBase64String(base64);

            return System.Text.Encoding.UTF8.GetString(b);


        }

        /// <summary>
        /// Convert Miles into Kilometres
        /// </summary>
        /// <param name="miles">Double measurement in Miles</param>
        /// <returns>Double measurement in Kilometres</returns>
        public static double MilesToKilometres(this double miles)
        {
            // According to The International System of Units (SI):
            // 1 mile (international) = 1609.344 meter (exactly).
            return miles * 1.609344;
        }

        /// <summary>
        /// Convert Kilometres into Miles
        /// </summary>
        /// <param name="km">Double measurement in Kilometres</param>
        /// <returns>Double measurement in Miles</returns>
        public static double KilometresToMiles(this double km)
        {
            // According to The International System of Units (SI):
            // 1 mile = 1.609344 kilometer (exactly).
            // Hence 1/1.609344 = 0.621371192237334.
            return km * 0.621371192237334;
        }
    }
}
