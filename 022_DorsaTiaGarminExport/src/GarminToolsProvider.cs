using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.GarminExport;

/// <summary>
/// Ein Werkzeugpaket (splitter oder mkgmap): Kennung, Name des Jars und die bekannten Ablageorte
/// ausserhalb des Werkzeugordners.
/// </summary>
public sealed class GarminToolPackage
{
    internal GarminToolPackage(string id, string jarName, params string[] systemPaths)
    {
        Id = id;
        JarName = jarName;
        SystemPaths = systemPaths;
    }

    /// <summary>Kennung im Build-Schluessel des Karten-Caches.</summary>
    public string Id { get; }

    /// <summary>Dateiname des Jars, z. B. "mkgmap.jar".</summary>
    public string JarName { get; }

    /// <summary>Ablageorte der Paketverwaltung (z. B. Debian: /usr/share/mkgmap/mkgmap.jar).</summary>
    public IReadOnlyList<string> SystemPaths { get; }

    /// <summary>
    /// Bytes, die fuer dieses Paket noch zu laden sind. Die Werkzeuge sind Programme des Rechners
    /// und werden nie geladen, daher 0.
    /// </summary>
    public long Size => 0;

    public override string ToString() => Id;
}

/// <summary>
/// Findet Java, splitter und mkgmap auf dem Rechner: im Werkzeugordner (auch in einem
/// entpackten Unterordner wie "mkgmap-r4923"), an den Orten der Paketverwaltung, Java zudem
/// ueber JAVA_HOME und PATH. Fehlt etwas, meldet <see cref="EnsureAsync"/> das; geladen wird nichts.
/// </summary>
public sealed class GarminToolsProvider
{
    public static readonly GarminToolPackage Splitter = new GarminToolPackage("splitter", "splitter.jar",
        "/usr/share/mkgmap-splitter/splitter.jar", "/usr/share/java/splitter.jar");

    public static readonly GarminToolPackage Mkgmap = new GarminToolPackage("mkgmap", "mkgmap.jar",
        "/usr/share/mkgmap/mkgmap.jar", "/usr/share/java/mkgmap.jar");

    private readonly string _toolsDir;

    /// <summary>
    /// The HTTP client is accepted for the service's sake but not used: the tools are never
    /// downloaded.
    /// </summary>
    public GarminToolsProvider(string toolsDir, HttpClient http)
    {
        _toolsDir = toolsDir;
    }

    /// <summary>Ordner, in den der Benutzer Java (Unterordner "jre"), splitter und mkgmap legen kann.</summary>
    public string ToolsDir => _toolsDir;

    /// <summary>Die Pakete, deren Jar nirgends gefunden wird.</summary>
    public IReadOnlyList<GarminToolPackage> MissingPackages()
        => new[] { Splitter, Mkgmap }.Where(p => FindJar(p) == null).ToList();

    /// <summary>
    /// Stellt die Werkzeuge bereit. Wirft <see cref="GarminExportException"/> mit
    /// <see cref="GarminExportError.JavaNotStartable"/>, wenn Java fehlt, und mit
    /// <see cref="GarminExportError.ToolsDownloadFailed"/>, wenn ein Jar fehlt.
    /// </summary>
    public Task<GarminTools> EnsureAsync(IProgress<GarminExportProgress>? progress, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        progress?.Report(new GarminExportProgress(GarminExportStage.Tools, null, "java, splitter, mkgmap"));
        var java = FindJava()
            ?? throw new GarminExportException(GarminExportError.JavaNotStartable,
                "Java nicht gefunden (" + Path.Combine(_toolsDir, "jre") + ", JAVA_HOME, PATH).");
        var splitter = FindJar(Splitter) ?? throw Missing(Splitter);
        var mkgmap = FindJar(Mkgmap) ?? throw Missing(Mkgmap);
        progress?.Report(new GarminExportProgress(GarminExportStage.Tools, 100, null));
        return Task.FromResult(new GarminTools(java, splitter, mkgmap));
    }

    private GarminExportException Missing(GarminToolPackage p)
        => new GarminExportException(GarminExportError.ToolsDownloadFailed,
            p.JarName + " nicht gefunden (" + _toolsDir + ", " + string.Join(", ", p.SystemPaths) + ").");

    /// <summary>
    /// Looks in the tools folder first, then in its subfolders (highest name first, so
    /// "mkgmap-r4923" wins over "mkgmap-r4900"), then at the package manager's paths.
    /// </summary>
    internal string? FindJar(GarminToolPackage p)
    {
        try
        {
            if (Directory.Exists(_toolsDir))
            {
                var direct = Path.Combine(_toolsDir, p.JarName);
                if (File.Exists(direct)) return direct;
                foreach (var dir in Directory.GetDirectories(_toolsDir).OrderByDescending(d => d, StringComparer.Ordinal))
                {
                    var nested = Path.Combine(dir, p.JarName);
                    if (File.Exists(nested)) return nested;
                }
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return p.SystemPaths.FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// A JRE inside the tools folder wins, then JAVA_HOME, then the first java on PATH.
    /// </summary>
    internal string? FindJava()
    {
        var exe = OperatingSystem.IsWindows() ? "java.exe" : "java";
        var candidates = new List<string> { Path.Combine(_toolsDir, "jre", "bin", exe) };
        var home = Environment.GetEnvironmentVariable("JAVA_HOME");
        if (!string.IsNullOrWhiteSpace(home)) candidates.Add(Path.Combine(home, "bin", exe));
        foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
        {
            if (dir.Trim().Length > 0) candidates.Add(Path.Combine(dir.Trim(), exe));
        }
        return candidates.FirstOrDefault(File.Exists);
    }

    /// <summary>Loescht eine Datei, wenn moeglich; Fehler werden verschluckt.</summary>
    public static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path)) File.Delete(path);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Loescht einen Ordner samt Inhalt, wenn moeglich; Fehler werden verschluckt.</summary>
    public static void TryDeleteDir(string path)
    {
        try
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
