/*
 * Reads a license record from a JSON object of string fields and decides whether it is genuine and
 * unexpired. It hashes the joined fields and compares the result with the record's LicenseKey
 * value. Any parse or lookup failure is caught and logged, so the object is still constructed,
 * with IsValid left false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DorsaTia.Extensions;


namespace DorsaTia.Models
{
    public class Deco
    {
        public string Name { get; private set; }
        public string Address { get; private set; }
        public string Email { get; private set; }
        public string Module { get; private set; }
        public DateTime ValidUntil { get; private set; }
        public bool IsValid { get; private set; }

        public Deco(string json)
        {
            try
            {
                // Null, empty or "{}" input skips all parsing, so every property keeps its default
                // and IsValid is false.
                if (!string.IsNullOrEmpty(json))
                {
                    var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    if (jsonObj != null && jsonObj.Any())
                    {
                        Name = jsonObj["Name"]?.Trim();
                        Address = jsonObj["Address"]?.Trim();
                        Email = jsonObj["Email"]?.Trim();
                        Module = jsonObj["Module"]?.Trim();
                        var validUntilStr = jsonObj["ValidUntil"]?.Trim();
                        ValidUntil = DateTime.Parse(validUntilStr);
                        // Uses the trimmed ValidUntil text, not the parsed date, so reformatting
                        // that text changes the hash even when the date is the same.
                        var codedString = (Name + "-" + Address + "-" + Email + "-" + validUntilStr + "-" + Module).ToBase64String();
                        var sha1 = SHA1.Create();
                        var data = Encoding.UTF8.GetBytes(codedString);
                        // BitConverter gives uppercase hex pairs joined by dashes, such as
                        // "0A-1B-…". Removing the dashes leaves 40 uppercase hex characters.
                        var hash = BitConverter.ToString(sha1.ComputeHash(data, 0, data.Length)).Replace("-", "");
                        // The string comparison is ordinal and case-sensitive. ValidUntil equal to
                        // today still passes, because DateTime.Today is today's midnight.
                        IsValid = hash == jsonObj["LicenseKey"] && ValidUntil >= DateTime.Today;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing key throws KeyNotFoundException, and an unparseable date throws
                // FormatException. Fields assigned before the failure keep their values.
                Trace.WriteLine($"Create Deco failed: {ex}", "Error");
            }
        }
    }
}
