using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using DorsaTia.Core.Support;

namespace DorsaTia.App.Support;

/// <summary>
/// Sammelt, was eine Support-Anfrage mitschickt (Programm- und Systemangaben, Einstellungen,
/// aktuelle Route, Protokoll), und liefert Portal-Adresse, HttpClient und Anmeldung für die
/// Portal-Dienste (Support, Kartenstil-Cloud).
/// </summary>
public static class SupportPackageFactory
{
    /// <summary>
    /// Einstellung, die das Portal auf eine andere Adresse lenkt (z. B. ein Portal auf diesem
    /// Rechner); leer = das offizielle Portal.
    /// </summary>
    public const string PortalSettingKey = "SupportPortalBase";

    public const string SupportMailAddress = SupportRequestDefaults.SupportMailAddress;

    private static HttpClient? _http;

    /// <summary>Ein Dienst aus dem App-Container; null ohne Container.</summary>
    public static T? Dienst<T>() where T : class => App.Services?.GetService(typeof(T)) as T;

    /// <summary>Der gemeinsame HttpClient der Portal-Dienste (einmal je Prozess).</summary>
    public static HttpClient Http => _http ??= SupportRequestClient.CreateHttpClient("DorsaTia/" + AppVersion());

    public static string AppVersion() =>
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

    public static string PlatformName =>
        OperatingSystem.IsWindows() ? "Windows"
        : OperatingSystem.IsMacOS() ? "macOS"
        : OperatingSystem.IsLinux() ? "Linux"
        : RuntimeInformation.OSDescription;

    /// <summary>Die Protokolldatei dieses Laufs.</summary>
    public static string LogPath => DebugLog.FilePath;

    /// <summary>Die Absturzdatei neben dem Protokoll (fehlt sie, bleibt sie aus dem Paket).</summary>
    public static string CrashPath => Path.Combine(Path.GetDirectoryName(DebugLog.FilePath) ?? "", "crash.log");

    /// <summary>Die hinterlegte E-Mail-Adresse des Nutzers; null, wenn keine gespeichert ist.</summary>
    public static string? AccountEmail(ISettingsService? settings)
    {
        var mail = settings?.Get<string>("Email", "");
        return string.IsNullOrWhiteSpace(mail) ? null : mail.Trim();
    }

    /// <summary>True, wenn eine Einstellung das Portal umlenkt.</summary>
    public static bool IsPortalOverridden => SupportRequestClient.NormalizePortalBase(PortalSetting()) != null;

    /// <summary>Die Portal-Adresse: die Umlenkung aus der Einstellung, sonst das offizielle Portal.</summary>
    public static Uri ResolvePortalBase() =>
        SupportRequestClient.NormalizePortalBase(PortalSetting())
        ?? SupportRequestClient.NormalizePortalBase(SupportRequestDefaults.DefaultPortal)!;

    private static string? PortalSetting() => Dienst<ISettingsService>()?.Get<string>(PortalSettingKey, "");

    /// <summary>
    /// Das Anmelde-Token eines Portal-Kontos. Dieses Programm meldet sich bei keinem Konto an:
    /// immer null.
    /// </summary>
    public static string? CurrentJws() => null;

    /// <summary>Der gespeicherte Lizenzschlüssel; null ohne Schlüssel.</summary>
    public static string? LegacyLicenseKey()
    {
        var key = LicenseGate.Current?.GetLicenseKey();
        return string.IsNullOrEmpty(key) ? null : key;
    }

    public static string DownloadsFolder(IPlatformService? platform)
    {
        var folder = platform?.GetDownloadsFolder();
        if (string.IsNullOrEmpty(folder))
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Legt das Paket im Download-Ordner ab und gibt den Pfad zurück.</summary>
    public static string SaveToDownloads(byte[] zip, string? ticketId, IPlatformService? platform)
    {
        var name = string.IsNullOrEmpty(ticketId)
            ? "support-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".zip"
            : "support-" + string.Concat(ticketId.Split(Path.GetInvalidFileNameChars())) + ".zip";
        var path = Path.Combine(DownloadsFolder(platform), name);
        File.WriteAllBytes(path, zip);
        return path;
    }

    /// <summary>Programm-, System- und Kartenangaben für support.json.</summary>
    public static SupportInfo CollectInfo(MainWindowViewModel? main, Window? mainWindow, ISettingsService? settings,
        string description, string? replyTo)
    {
        var info = new SupportInfo
        {
            Product = "TDMac",
            Version = AppVersion(),
            Edition = LicenseGate.IsFreeEdition ? "Free" : "Pro",
            Platform = PlatformName,
            Os = RuntimeInformation.OSDescription,
            OsBuild = Environment.OSVersion.Version.ToString(),
            Architecture = RuntimeInformation.OSArchitecture.ToString(),
            Runtime = RuntimeInformation.FrameworkDescription,
            Language = CultureInfo.CurrentUICulture.Name,
            TimestampUtc = DateTimeOffset.UtcNow,
            MemoryWorkingSetMB = Environment.WorkingSet / (1024 * 1024),
            MemoryTotalMB = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024),
            LicenseTier = LicenseGate.IsFreeEdition ? "free" : "pro",
            AccountEmail = replyTo ?? AccountEmail(settings),
            Description = description,
        };
        if (LicenseGate.Current?.SerialNumber is { } serial)
            info.LicenseId = serial.ToString(CultureInfo.InvariantCulture);
        if (main?.Map.SelectedMode is { } mode)
        {
            info.MapProvider = mode.Mode.ToString();
            info.MapName = mode.DisplayName;
        }
        if (main?.CurrentItem is { } item)
        {
            info.RouteName = item.Name;
            info.RoutePointCount = item.Points.Count;
        }
        if (mainWindow?.Screens is { } screens)
        {
            foreach (var s in screens.All)
                info.Screens.Add(new SupportScreenInfo
                {
                    Width = s.Bounds.Width,
                    Height = s.Bounds.Height,
                    Dpi = 96 * s.Scaling,
                    Primary = s.IsPrimary,
                });
        }
        return info;
    }

    /// <summary>Schreibt die aktuelle Route bzw. den Track als GPX in eine temporäre Datei; null ohne Inhalt.</summary>
    public static string? TryExportCurrentRoute(RouteItemViewModel? item, IPlatformService? platform)
    {
        if (item == null || (item.SourceRoute == null && item.SourceTrack == null))
            return null;
        try
        {
            var path = Path.Combine(Path.GetTempPath(), "dorsatia-support-" + Guid.NewGuid().ToString("N") + ".gpx");
            using (var stream = File.Create(path))
            using (var writer = new GpxWriter(stream))
            {
                if (item.SourceRoute != null) writer.WriteRoute(item.SourceRoute);
                else writer.WriteTrack(item.SourceTrack!);
            }
            return path;
        }
        catch (Exception ex)
        {
            DebugLog.Write("SupportPackageFactory.TryExportCurrentRoute: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Alle Einstellungen für settings.json; Werte von Schlüsseln, Kennwörtern und Token werden
    /// nicht mitgeschickt.
    /// </summary>
    public static IDictionary<string, object> CollectSettings(ISettingsService? settings)
    {
        var result = new SortedDictionary<string, object>(StringComparer.Ordinal);
        if (settings == null)
            return result;
        foreach (var entry in settings.Snapshot())
        {
            var geheim = entry.Name.Contains("Key", StringComparison.OrdinalIgnoreCase)
                || entry.Name.Contains("Token", StringComparison.OrdinalIgnoreCase)
                || entry.Name.Contains("Password", StringComparison.OrdinalIgnoreCase);
            result[entry.Name] = geheim && !string.IsNullOrEmpty(entry.Value) ? "***" : entry.Value;
        }
        return result;
    }
}
