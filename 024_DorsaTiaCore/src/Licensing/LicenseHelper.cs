using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DorsaTia.Core.Licensing;

/// <summary>
/// Provides license information which is embedded in the license key.
/// </summary>
public static class LicenseHelper
{
    private const string KeyHex = "YOUR_AES_KEY_HEX";
    private const string IvHex  = "YOUR_AES_IV_HEX";

    /// <summary>
    /// Evaluate date of license creation from license key
    /// </summary>
    /// <param name="licenseKey">license key</param>
    /// <returns>Date of license creation</returns>
    public static DateTime? GetLicenseCreateDate(string licenseKey)
    {
        // The date must be exactly "dd.MM.yyyy", for example "05.03.2021". Any other shape throws
        // inside ParseField and yields null.
        return ParseField(licenseKey, "CreateDate:", v =>
            DateTime.ParseExact(v, "dd.MM.yyyy", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Evaluate license serial number from license key
    /// </summary>
    /// <param name="licenseKey">license key</param>
    /// <returns>license serial number</returns>
    public static int? GetLicenseSerialNumber(string licenseKey)
    {
        return ParseField(licenseKey, "Number:", v =>
            int.Parse(v, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Evaluate number of valid days from license key
    /// </summary>
    /// <param name="licenseKey">license key</param>
    /// <returns>number of licensed days</returns>
    public static int? GetLicenseValidDays(string licenseKey)
    {
        return ParseField(licenseKey, "ValidDays:", v =>
            int.Parse(v, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Evaluate the upload limit from license key.
    /// </summary>
    public static int? GetLicenseUploadLimit(string licenseKey)
    {
        return ParseField(licenseKey, "UL:", v =>
            int.Parse(v, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Simple validity check on the serial field of a license key.
    /// </summary>
    public static bool IsSerialNumberValid(string licenseKey)
    {
        // A null or empty key is never valid. Otherwise the key is valid only when a Number field
        // decrypts and parses to a value of zero or more.
        if (string.IsNullOrEmpty(licenseKey)) return false;
        var serial = GetLicenseSerialNumber(licenseKey);
        return serial.HasValue && serial.Value >= 0;
    }

    /// <summary>
    /// SHA1 hex for a string.
    /// </summary>
    public static string GetSha1(string text)
    {
        // Convert.ToHexString gives 40 upper-case hex characters. A null text throws here.
        var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(bytes);
    }

    /// <summary>
    /// Extracts a single '-'-separated field from the decrypted license key.
    /// Lookup is by prefix, e.g. "CreateDate:..-..Number:..-..ValidDays:..".
    ///
    /// Returns null if the key is null, the AES block doesn't decrypt cleanly,
    /// or the requested field isn't present.
    /// </summary>
    private static T? ParseField<T>(string licenseKey, string prefix, Func<string, T> parse) where T : struct
    {
        // Decryption or parse failures never escape this method. They are traced and turned into
        // null.
        if (string.IsNullOrEmpty(licenseKey)) return null;
        try
        {
            var plaintext = DecryptAes(licenseKey, KeyHex, IvHex);
            if (string.IsNullOrEmpty(plaintext)) return null;

            // Splitting on '-' also splits values that contain a dash. "Number:-5" becomes
            // "Number:" and "5", the empty value fails int.Parse, and the result is null.
            var fields = plaintext.Split('-', StringSplitOptions.RemoveEmptyEntries)
                                  .Select(p => p.Trim());
            foreach (var field in fields)
            {
                // The prefix is matched case-insensitively and the first matching field wins. Any
                // later duplicate is ignored.
                if (field.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    var value = field.Substring(prefix.Length).Trim();
                    // A parse exception here is caught below, so a malformed value returns null
                    // rather than throwing.
                    return parse(value);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"LicenseHelper.ParseField({prefix}) failed: {ex.Message}");
        }
        return null;
    }

    private static string DecryptAes(string cipherHex, string keyHex, string ivHex)
    {
        var cipherBytes = HexToBytes(cipherHex);
        var keyBytes    = HexToBytes(keyHex);
        var ivBytes     = HexToBytes(ivHex);
        // A null, empty or odd-length hex string gives no bytes and no plaintext. Non-hex
        // characters throw from Convert.ToByte instead.
        if (cipherBytes == null || keyBytes == null || ivBytes == null) return null;

        using var aes = Aes.Create();
        aes.Key     = keyBytes;
        aes.IV      = ivBytes;
        // CBC with PKCS7 must match the settings used to encrypt the key. A wrong key or IV
        // usually fails the padding check and throws.
        aes.Mode    = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var decryptor = aes.CreateDecryptor();
        using var ms = new MemoryStream(cipherBytes);
        using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
        using var sr = new StreamReader(cs);
        return sr.ReadToEnd();
    }

    private static byte[] HexToBytes(string hex)
    {
        // Each byte takes two hex digits. For example, "0A1F" becomes { 0x0A, 0x1F }.
        if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0) return null;
        var bytes = new byte[hex.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return bytes;
    }
}
