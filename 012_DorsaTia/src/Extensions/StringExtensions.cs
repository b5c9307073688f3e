/*
 * Extension helpers over strings for a WPF map application: text measuring, hashtag parsing, URI,
 * e-mail, GUID and date checks, Base64 and SHA-1 conversion, and map-coordinate parsing. The
 * coordinate work rests on three shared static regexes. RegexDouble finds signed numbers with a
 * fractional part, RegexLocationDecimal finds a comma-joined pair of them, and
 * RegexStreetViewLocation finds a Street View style URL. The IsLocation predicates gate the
 * GetLocation parsers, which first rewrite URL fragments such as "!1d…!2d…" or "point=…%2C…" into
 * a plain pair. They then read the first and last RegexDouble matches as the two coordinates. The
 * location parsers trace failures as "Error" and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Routing;

namespace DorsaTia.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Needs digits, a dot and at least one fractional digit, so "12" does not match but
        /// "-12.5" does; the pattern is unanchored, so IsMatch succeeds if such a number appears
        /// anywhere in the text.
        /// </summary>
        private static Regex RegexDouble { get; } = new Regex(@"-?\d+(?:\.\d+)");
        /// <summary>
        /// Two such numbers joined by a comma with no spaces, e.g. "47.1,8.5"; callers strip spaces
        /// before matching.
        /// </summary>
        private static Regex RegexLocationDecimal = new Regex(@"-?\d+(?:\.\d+),-?\d+(?:\.\d+)");
        /// <summary>
        /// Group 1 captures the coordinate pair that follows "?cbll=" in a Street View URL.
        /// </summary>
        private static Regex RegexStreetViewLocation = new Regex("https://maps.google.com/\\?cbll=(-?\\d+(?:\\.\\d+),-?\\d+(?:\\.\\d+))");

        /// <summary>
        /// Lays the text out in Segoe UI at the given size with pixelsPerDip 1 and returns its
        /// width and height in device-independent units; null or empty text gives 0×0.
        /// </summary>
        public static Size MeasureString(this string candidate, double fontSize)
        {
            if (string.IsNullOrEmpty(candidate)) return new Size(0, 0);

            var formattedText = new FormattedText(candidate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontSize, Brushes.Black, new NumberSubstitution(), 1); return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Returns null when either side is null or empty, otherwise true when the two parsed tag
        /// lists share at least one tag; the comparison is ordinal and case-sensitive, so "#Alps"
        /// and "#alps" do not match.
        /// </summary>
        public static bool? IsHashTagMatch(this string hashTags, string hashTagsToMatch)
        {
            if (string.IsNullOrEmpty(hashTags) || string.IsNullOrEmpty(hashTagsToMatch))
                return null;

            var hashTagsList = ParseHashTags(hashTags);
            var hashTagsToMatchList = ParseHashTags(hashTagsToMatch);
            if (hashTagsList == null || hashTagsToMatchList == null)
                return false;

            return hashTagsList.Intersect(hashTagsToMatchList).Any();
        }

        /// <summary>
        /// A valid tag starts with '#', contains exactly one '#' and does not end with a space, so
        /// "#alps" passes while "#a#b" and "alps" fail.
        /// </summary>
        public static bool IsValidHashTag(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            if (!text.StartsWith("#"))
                return false;

            if (text.ToArray().Count(c => c == '#') != 1)
                return false;

            return !text.EndsWith(" ") ? true : false;
        }

        /// <summary>
        /// Splits on '#' and spaces and prefixes each piece with '#', so plain words become tags
        /// too: "#alps road #alps" gives "#alps" and "#road". Duplicates are dropped in first-seen
        /// order, and null or empty input returns null rather than an empty list.
        /// </summary>
        public static List<string> ParseHashTags(this string text)
        {
            var hashTags = new List<string>();

            if (string.IsNullOrEmpty(text))
                return null;

            foreach (var item in text.Split(new[] { '#', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                var hashTag = "#" + item.Trim();
                if (hashTag.IsValidHashTag() && !hashTags.Contains(hashTag))
                    hashTags.Add(hashTag);
            }

            return hashTags;
        }

        /// <summary>
        /// Accepts absolute URIs only; relative or unparsable text gives null.
        /// </summary>
        public static Uri GetUri(this string text)
        {
            if (Uri.TryCreate(text, UriKind.Absolute, out Uri uri))
            {
                return uri;
            }

            return null;
        }

        public static bool IsValidUri(this string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out Uri uri);
        }

        public static bool IsValidRelativeUri(this string text)
        {
            return Uri.TryCreate(text, UriKind.Relative, out Uri uri);
        }

        /// <summary>
        /// Only FormatException is caught, so callers need non-null, non-empty text; any form
        /// MailAddress accepts counts, including one with a display name.
        /// </summary>
        public static bool IsValidEmailAddress(this string text)
        {
            try
            {
                var mail = new MailAddress(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Upper-cases the first character using the current culture and keeps the rest unchanged;
        /// the text must have at least one character.
        /// </summary>
        public static string CapitalizeFirstLetter(this string text)
        {
            if (text.Length == 1)
            {
                text = $"{char.ToUpper(text[0])}";
            }
            else
            {
                text = $"{char.ToUpper(text[0])}{text.Substring(1)}";
            }

            return text;
        }

        public static string GetTrimmedString(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return text.Trim();
        }

        /// <summary>
        /// Cuts the text to at most number characters; null or empty text gives an empty string.
        /// </summary>
        public static string MaxFirstChars(this string text, int number)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            if (text.Length <= number)
                return text;

            return text.Substring(0, number) ?? "";
        }

        public static string ToBase64String(this string text)
        {
            return Base64Encode(text);
        }

        public static string FromBase64String(this string text)
        {
            return Base64Decode(text);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and returns 40 upper-case hex characters with the separators
        /// removed; null or empty text gives null.
        /// </summary>
        public static string GetSHA1(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            var crypt = SHA1.Create();
            var bytes = Encoding.UTF8.GetBytes(text);

            var hash = crypt.ComputeHash(bytes, 0, bytes.Length);
            return BitConverter
                .ToString(hash)
                .Replace("-", "");
        }

        /// <summary>
        /// Rejects empty text, lengths not divisible by 4 and any whitespace before attempting a
        /// decode; any exception from the decode means false.
        /// </summary>
        public static bool IsBase64(this string base64String)
        {
            if (string.IsNullOrEmpty(base64String)
                || base64String.Length % 4 != 0
                || base64String.Contains(" ")
                || base64String.Contains("\t")
                || base64String.Contains("\r")
                || base64String.Contains("\n"))
                return false;
            try
            {
                Convert.FromBase64String(base64String);
                return true;
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch (Exception)
            // ReSharper restore EmptyGeneralCatchClause
            {
            }
            return false;
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64, so unchecked input can be tested
        /// with IsBase64 first.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// True if a fraction-bearing number appears anywhere in the text; Regex.IsMatch throws for
        /// null.
        /// </summary>
        public static bool IsDouble(this string text)
        {
            return RegexDouble.IsMatch(text);
        }

        /// <summary>
        /// Empty text counts as digits-only; char.IsDigit accepts any Unicode decimal digit, not
        /// just 0–9.
        /// </summary>
        public static bool IsDigit(this string text)
        {
            if (text == null)
                return false;

            return !text.ToArray().Any(c => !char.IsDigit(c));
        }

        /// <summary>
        /// Has a minimum precision after the decimal character.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="minPrecision"></param>
        /// <returns></returns>
        public static bool IsDouble(this string text, int minPrecision)
        {
            // Splits on both '.' and ',' and needs exactly two parts, the second at least
            // minPrecision long. With 3, "12.345" gives true, while "1,2.5" gives three parts and
            // false.
            if (RegexDouble.IsMatch(text))
            {
                var split = text.Split(['.', ','], StringSplitOptions.RemoveEmptyEntries);
                return split.Length == 2 && split[1].Length >= minPrecision;
            }
            return false;
        }

        /// <summary>
        /// The space-stripped text must hold exactly one decimal pair, as in "47.1, 8.5"; otherwise
        /// the original text is tested as a degree/minute form.
        /// </summary>
        public static bool IsLocation(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            var candidate = text.Replace(" ", string.Empty);
            if (RegexLocationDecimal.IsMatch(candidate) && RegexLocationDecimal.Matches(candidate).Count == 1)
                return true;

            if (IsLocationRadian(text))
                return true;

            return false;
        }

        /// <summary>
        /// Needs exactly one Street View URL. It then parses the first decimal pair in the text and
        /// accepts it only if the Location passes IsValid and is not IsDefault.
        /// </summary>
        public static bool IsValidStreetViewLocation(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            if (RegexStreetViewLocation.IsMatch(text) && RegexStreetViewLocation.Matches(text).Count == 1)
            {
                if (RegexLocationDecimal.IsMatch(text))
                {
                    var location = RegexLocationDecimal.Match(text).Value.GetLocation();
                    if (location != null && location.IsValid() && location.IsDefault() == false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsLocationDecimal(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            var candidate = text.Replace(" ", string.Empty);
            if (RegexLocationDecimal.IsMatch(candidate) && RegexLocationDecimal.Matches(candidate).Count == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Shape test for degree/minute text of up to 50 characters. It needs exactly two '°',
        /// exactly two apostrophes, more than four digits, exactly two of the upper-case letters N,
        /// E, W and S, and at least two of ',' or '.'. "47°22.5'N, 8°32.1'E" passes with three
        /// separators; any other upper-case N, E, W or S in the text also counts.
        /// </summary>
        public static bool IsLocationRadian(this string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length > 50)
                return false;

            var candidate = text.ToArray();
            if (candidate.Count(c => c == '°') == 2)
                if (candidate.Count(c => c == '\'') == 2)
                    if (candidate.Count(c => char.IsDigit(c)) > 4)
                        if (candidate.Count(c => "NEWS".Contains(c)) == 2)
                            if (candidate.Count(c => ",.".Contains(c)) >= 2)
                                return true;
            return false;
        }

        /// <summary>
        /// Only degree/minute text reaches the WayPointResolver, which is asked for one result; the
        /// first result is converted. Non-matching text, no result or any exception gives null.
        /// </summary>
        public static async Task<Location> TryFindLocation(this string text)
        {
            try
            {
                if (text.IsLocationRadian() == false)
                    return null;

                var resolver = new WayPointResolver();
                var locations = await resolver.TryFindLocationAsync(text, 1);
                if (locations != null && locations.Any())
                {
                    var location = locations.First().GetLocation();
                    if (location != null)
                        return location;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.GetLocation failed: {ex}", "Error");
            }

            return null;
        }

        public static Location GetLocation(this string text)
        {
            try
            {
                // Rewrites "!1d47.1!2d8.5" into "47.1,8.5" before validation.
                if (text.Contains("!1d") && text.Contains("!2d"))
                {
                    text = text.Replace("!1d", "").Replace("!2d", ",");
                }

                // Requires exactly one decimal pair after spaces are removed.
                if (text.IsLocationDecimal() == false)
                    return null;

                // The first and last fraction-bearing numbers become latitude and longitude,
                // parsed with the invariant culture so '.' is always the decimal separator.
                var latitude = RegexDouble.Matches(text).OfType<Match>().First().Value;
                var longitude = RegexDouble.Matches(text).OfType<Match>().Last().Value;
                var latitudeDouble = double.Parse(latitude, CultureInfo.InvariantCulture);
                var longitudeDouble = double.Parse(longitude, CultureInfo.InvariantCulture);
                return new Location(latitudeDouble, longitudeDouble);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.GetLocation failed: {ex}", "Error");
            }

            return null;
        }

        public static Location GetLocationReverseOrder(this string text)
        {
            try
            {
                if (text.Contains("!1d") && text.Contains("!2d"))
                {
                    text = text.Replace("!1d", "").Replace("!2d", ",");
                }

                // Uses IsLocation, so degree/minute text also passes this gate.
                if (text.IsLocation() == false)
                    return null;

                var latitude = RegexDouble.Matches(text).OfType<Match>().First().Value;
                var longitude = RegexDouble.Matches(text).OfType<Match>().Last().Value;
                // Swaps the two: the first number becomes longitude and the last latitude, so
                // "8.5,47.1" yields Location(47.1, 8.5).
                var latitudeDouble = double.Parse(longitude, CultureInfo.InvariantCulture);
                var longitudeDouble = double.Parse(latitude, CultureInfo.InvariantCulture);
                return new Location(latitudeDouble, longitudeDouble);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.GetLocation failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Uses the same rewrite, gate and swap as GetLocationReverseOrder; only the trace text
        /// differs.
        /// </summary>
        public static Location GetLocationFrom1d2d(this string text)
        {
            try
            {
                if (text.Contains("!1d") && text.Contains("!2d"))
                {
                    text = text.Replace("!1d", "").Replace("!2d", ",");
                }

                if (text.IsLocation() == false)
                    return null;

                var latitude = RegexDouble.Matches(text).OfType<Match>().First().Value;
                var longitude = RegexDouble.Matches(text).OfType<Match>().Last().Value;
                var latitudeDouble = double.Parse(longitude, CultureInfo.InvariantCulture);
                var longitudeDouble = double.Parse(latitude, CultureInfo.InvariantCulture);
                return new Location(latitudeDouble, longitudeDouble);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.GetLocationFrom1d2d failed: {ex}", "Error");
            }

            return null;
        }

        public static Location TryGetLocationFromKurviger(this string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return null;

                // Strips "point=" and decodes URL-encoded commas, so "point=47.1%2C8.5" becomes
                // "47.1,8.5".
                text = text.Replace("point=", "");
                if (text.Contains("%2C"))
                    text = text.Replace("%2C", ",");

                if (text.IsLocation() == false)
                    return null;

                // The variable names are crossed here and crossed back in the parse below, so the
                // result keeps the text order: "47.1,8.5" yields Location(47.1, 8.5).
                var latitude = RegexDouble.Matches(text).OfType<Match>().Last().Value;
                var longitude = RegexDouble.Matches(text).OfType<Match>().First().Value;
                var latitudeDouble = double.Parse(longitude, CultureInfo.InvariantCulture);
                var longitudeDouble = double.Parse(latitude, CultureInfo.InvariantCulture);
                return new Location(latitudeDouble, longitudeDouble);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.TryGetLocationFromKurviger failed: {ex}", "Error");
            }

            return null;
        }

        public static string TryGetNameFromKurvigerRoutePoint(this string text)
        {
            try
            {
                // Text without "&pname" gives an empty string; null text throws inside the try and
                // gives null.
                if (text.Contains("&pname") == false)
                    return string.Empty;

                // Returns the last non-empty piece after splitting on '=', e.g.
                // "point=47.1%2C8.5&pname=Pass" gives "Pass".
                var split = text.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                return split?.LastOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.GetNameFromKurvigerRoutePoint failed: {ex}", "Error");
            }

            return null;
        }

        public static bool TryGetShapingPointFromKurvigerRoutePoint(this string text)
        {
            try
            {
                if (text.Contains("&shaping") == false)
                    return false;

                // Matches "&shaping", any one character, one digit, then "=true" or "=false". Only
                // the first match is read, and the result is true only when it ends in "true".
                var regex = new Regex(@"&shaping.[\d]=(true)|&shaping.[\d]=(false)");
                if (regex.IsMatch(text))
                {
                    var match = regex.Match(text);
                    if (match != null && match.Value.EndsWith("true"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StringExtensions.TryGetShapingPointFromKurvigerRoutePoint failed: {ex}", "Error");
            }

            return false;
        }

        /// <summary>
        /// Keeps only ASCII 0–9, so "+41 (0)44-123" becomes "41044123".
        /// </summary>
        public static string DigitsOnly(this string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(text, "[^0-9]", "");
        }

        public static bool IsGuid(this string text)
        {
            return Guid.TryParse(text, out Guid value);
        }

        /// <summary>
        /// Removes invalid filename characters and extra separators, then replaces spaces with
        /// underscores, so "A/B, C-D" becomes "AB_CD"; null or empty text throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string CleanupTomTomWayPointName(this string text)
        {
            return (RemoveInvalidCharactersTT(text)).Replace(" ", "_");
        }

        private static string RemoveInvalidCharactersTT(string name)
        {
            var invalidChars = Path.GetInvalidFileNameChars().ToList();
            invalidChars.Add('/');
            invalidChars.Add('\\');
            invalidChars.Add(':');
            invalidChars.Add(';');
            invalidChars.Add('?');
            invalidChars.Add(',');
            invalidChars.Add('-');

            if (string.IsNullOrEmpty(name) == false)
            {
                // The Any scan skips all the Replace calls when no listed character is present.
                if (name.Any(c => invalidChars.Contains(c)))
                {
                    foreach (var item in invalidChars)
                    {
                        name = name.Replace(item.ToString(), "");
                    }
                }

                return name;
            }
            else
                throw new ArgumentOutOfRangeException("Name not valid: " + name);
        }

        /// <summary>
        /// Try to convert a text to DateTime.ToShortDateString() and return the result. If failed, returns the original text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToShortDateString(this string text)
        {
            // Parsing and formatting both use the current culture.
            if (DateTime.TryParse(text, out var result))
            {
                return result.ToShortDateString();
            }

            return text;
        }

        /// <summary>
        /// Converts a string to DateTime if possible, otherwise returns null.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>A DateTime or null.</returns>
        public static DateTime? ToDateTime(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            if (DateTime.TryParse(text, out var result))
            {
                return result;
            }

            return null;
        }
    }
}
