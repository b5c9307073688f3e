/*
 * Reads fields from a license key given as hex text. Each getter converts the key, and the stored
 * key and IV, from hex to bytes, AES-decrypts the key into text, splits that text on '-' into
 * trimmed parts, and parses what follows the last ':' of the first part with the wanted prefix.
 * CreateDate, Number, ValidDays and UL each have their own getter. Each getter returns null when
 * the key is null or empty, when the prefix is absent, or when decryption or parsing throws. No
 * state changes between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DorsaTia.Helpers
{
    public class LicenseHelper
    {
        /// <summary>
        /// Hex text of the AES key, turned into bytes on every getter call; a value of odd length
        /// becomes null, which makes decryption throw.
        /// </summary>
        static string key = "LICENSE_AES_KEY_HEX_PLACEHOLDER";
        static string iv = "LICENSE_AES_IV_HEX_PLACEHOLDER";

        internal static DateTime? GetLicenseCreateDate(string licenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return null;
                }

                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    string[] parts = DecryptStringFromBytes_Aes(StringToByteArray(licenseKey), StringToByteArray(key), StringToByteArray(iv)).Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                    if (parts != null)
                    {
                        if (parts.Any(p => p.StartsWith("CreateDate:")))
                        {
                            // The fixed day.month.year pattern and invariant culture make the
                            // result independent of the machine's locale; text that does not match
                            // throws and ends in null.
                            return DateTime.ParseExact((parts.First(p => p.StartsWith("CreateDate:")).Trim().Split(new char[] { ':' }).LastOrDefault()), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (ArgumentException) { }
            catch (Exception) { }

            // Reached when the prefix is missing or any step above threw; both catches drop the
            // exception without writing anything.
            return null;
        }

        internal static int? GetLicenseSerialNumber(string licenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return null;
                }

                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    string[] parts = DecryptStringFromBytes_Aes(StringToByteArray(licenseKey), StringToByteArray(key), StringToByteArray(iv)).Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                    if (parts != null)
                    {
                        if (parts.Any(p => p.StartsWith("Number:")))
                        {
                            // Example: part "Number: 12" splits on ':' into "Number" and " 12",
                            // and int.Parse accepts the leading space and returns 12; non-numeric
                            // or overflowing text throws, and the catch turns that into null.
                            return int.Parse((parts.First(p => p.StartsWith("Number:")).Trim().Split(new char[] { ':' }).Last()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to Trace as errors; the caller still gets null.
                System.Diagnostics.Trace.WriteLine("LicenseKeyGenerator.GetLicenseSerialNumber: " + ex.Message, "Error");
            }

            return null;
        }

        internal static int? GetLicenseValidDays(string licenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return null;
                }

                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    string[] parts = DecryptStringFromBytes_Aes(StringToByteArray(licenseKey), StringToByteArray(key), StringToByteArray(iv)).Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                    if (parts != null)
                    {
                        if (parts.Any(p => p.StartsWith("ValidDays:")))
                        {
                            // Same parsing as the serial number, only the prefix differs.
                            return int.Parse((parts.First(p => p.StartsWith("ValidDays:")).Trim().Split(new char[] { ':' }).Last()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LicenseKeyGenerator.GetLicenseValidDays: " + ex.Message, "Error");
            }

            return null;
        }

        internal static int? GetLicenseUploadLimit(string licenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return null;
                }

                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    string[] parts = DecryptStringFromBytes_Aes(StringToByteArray(licenseKey), StringToByteArray(key), StringToByteArray(iv)).Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                    if (parts != null)
                    {
                        if (parts.Any(p => p.StartsWith("UL:")))
                        {
                            // The value after "UL:" is returned as parsed, with no range check.
                            return int.Parse((parts.First(p => p.StartsWith("UL:")).Trim().Split(new char[] { ':' }).Last()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LicenseKeyGenerator.GetLicenseValidDays: " + ex.Message, "Error");
            }

            return null;
        }

        /// <summary>
        /// Decrypts with the given key and IV in the provider's default CBC mode with PKCS7
        /// padding. The whole plain stream is read as text; StreamReader detects a byte order mark
        /// and otherwise assumes UTF-8. A wrong key, IV or cipher text usually surfaces as a
        /// CryptographicException from the padding check, which the getters catch.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments. 
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            // A null here comes from StringToByteArray rejecting odd-length or empty hex, and
            // turns into an ArgumentNullException.
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold the decrypted text. 
            string plaintext = null;

            // Create an AesCryptoServiceProvider object 
            // with the specified key and IV.
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                // A key whose length is not 16, 24 or 32 bytes, or an IV that is not 16 bytes,
                // throws on assignment.
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    // Read mode pulls cipher bytes from the memory stream and hands out plain
                    // bytes; the reader below drains it to the end so the final padded block is
                    // processed.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream 
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, for example "0AFF" into 0x0A and 0xFF. It
        /// returns null instead of throwing for null, empty or odd-length input.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            {
                return null;
            }

            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                // i steps by two, so i / 2 is the output index; Convert.ToByte with base 16
                // accepts either letter case and throws FormatException on a non-hex character.
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
