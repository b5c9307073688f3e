using System.Net.Mail;
using Newtonsoft.Json;


namespace DorsaTia.Core.Support;

public sealed class RecipientParseResult
{
    public List<string> Valid { get; } = new List<string>();

    public List<string> Invalid { get; } = new List<string>();

    public bool HasInvalid => Invalid.Count > 0;

    public bool IsEmpty => Valid.Count == 0 && Invalid.Count == 0;
}

public static class RecipientParser
{
    private static readonly char[] Separators = ",; \t\r\n".ToCharArray();

    public static RecipientParseResult Parse(string raw)
    {
        RecipientParseResult result = new RecipientParseResult();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return result;
        }

        HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string[] tokens = raw.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        foreach (string token in tokens)
        {
            string candidate = token.Trim().Trim('<', '>', '"', '\'');
            // Tokens that are empty after trimming, and repeats, are dropped silently rather than
            // reported as invalid.
            if (candidate.Length == 0 || !seen.Add(candidate))
            {
                continue;
            }

            if (IsValid(candidate))
            {
                result.Valid.Add(candidate);
            }
            else
            {
                result.Invalid.Add(candidate);
            }
        }

        return result;
    }

    public static bool IsValid(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        // Rejects a missing '@' or one at position 0 before MailAddress is built, so the cheap
        // cases skip parsing.
        if (address.IndexOf('@') <= 0)
        {
            return false;
        }

        try
        {
            MailAddress mail = new MailAddress(address);
            // MailAddress also accepts display-name and angle-bracket forms. Requiring the parsed
            // address to equal the input exactly, case included, keeps only bare addresses.
            if (!string.Equals(mail.Address, address, StringComparison.Ordinal))
            {
                return false;
            }

            string domain = mail.Host;
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }

            int dot = domain.IndexOf('.');
            // The domain must contain a dot that is neither first nor last, so "a@localhost" and
            // "a@host." are rejected.
            if (dot <= 0 || dot == domain.Length - 1)
            {
                return false;
            }

            if (domain.StartsWith(".", StringComparison.Ordinal) || domain.EndsWith(".", StringComparison.Ordinal))
            {
                return false;
            }

            if (domain.Contains(".."))
            {
                return false;
            }

            return true;
        }
        catch (FormatException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static string Join(IEnumerable<string> addresses)
    {
        // A null sequence gives an empty string instead of throwing.
        return string.Join(",", addresses ?? Array.Empty<string>());
    }
}

public sealed class SupportInfo
{
    [JsonProperty("product")]
    public string Product { get; set; }
    [JsonProperty("version")]
    public string Version { get; set; }
    [JsonProperty("edition")]
    public string Edition { get; set; }
    [JsonProperty("platform")]
    public string Platform { get; set; }
    [JsonProperty("os")]
    public string Os { get; set; }
    [JsonProperty("osBuild")]
    public string OsBuild { get; set; }
    [JsonProperty("architecture")]
    public string Architecture { get; set; }
    [JsonProperty("runtime")]
    public string Runtime { get; set; }
    [JsonProperty("language")]
    public string Language { get; set; }
    [JsonProperty("timestampUtc")]
    public DateTimeOffset TimestampUtc { get; set; }
    [JsonProperty("memoryWorkingSetMB")]
    public long? MemoryWorkingSetMB { get; set; }
    [JsonProperty("memoryTotalMB")]
    public long? MemoryTotalMB { get; set; }
    [JsonProperty("licenseId")]
    public string LicenseId { get; set; }
    [JsonProperty("licenseTier")]
    public string LicenseTier { get; set; }
    [JsonProperty("accountEmail")]
    public string AccountEmail { get; set; }
    [JsonProperty("mapProvider")]
    public string MapProvider { get; set; }
    [JsonProperty("mapName")]
    public string MapName { get; set; }
    [JsonProperty("routeName")]
    public string RouteName { get; set; }
    [JsonProperty("routePointCount")]
    public int? RoutePointCount { get; set; }
    [JsonProperty("description")]
    public string Description { get; set; }
    [JsonProperty("screens")]
    public List<SupportScreenInfo> Screens { get; set; } = new List<SupportScreenInfo>();
    [JsonProperty("extra")]
    public Dictionary<string, string> Extra { get; set; } = new Dictionary<string, string>();
}

public sealed class SupportScreenInfo
{
    [JsonProperty("width")]
    public int Width { get; set; }
    [JsonProperty("height")]
    public int Height { get; set; }
    [JsonProperty("dpi")]
    public double Dpi { get; set; }
    [JsonProperty("primary")]
    public bool Primary { get; set; }
}

public sealed class SupportPackageContent
{
    public SupportInfo Info { get; set; }

    public byte[] ScreenshotPng { get; set; }

    public string RouteGpxPath { get; set; }

    public string LogPath { get; set; }

    public string CrashPath { get; set; }

    public IDictionary<string, object> Settings { get; set; }

    public string OwnEmail { get; set; }
}

public sealed class SupportPackageResult
{
    public byte[] ZipBytes { get; set; }

    public List<string> Entries { get; set; } = new List<string>();

    public List<string> Notes { get; set; } = new List<string>();
}
