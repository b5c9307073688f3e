/*
 * Builds a routable Garmin gmapsupp image for one region by running two Java tools in sequence.
 * Splitter cuts the OSM pbf input into tiles and writes template.args, and mkgmap then compiles
 * those tiles, plus an optional generated TYP text file, into the image. The static argument
 * builders take IDs and names from GarminMapNaming, append the options for the chosen quality, and
 * have AssertCodePage check the finished mkgmap list. BuildAsync owns a per-region work directory,
 * which it wipes before and after the run, and moves the finished image into the output folder.
 * RunJavaAsync turns tool output into progress reports and LastLog, and turns cancellation, exit
 * codes and a routing warning into exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.GarminExport;

/// <summary>
/// Erzeugt aus OSM-Daten mit Splitter und mkgmap eine routbare gmapsupp.img fuer Garmin-Geraete.
/// Die Siebung (Levels, Punktdichte) haengt von der gewaehlten Qualitaet ab.
/// </summary>
public sealed class GarminMapBuilder
{
    /// <summary>
    /// Supplies the Java executable and the Splitter and mkgmap jar paths that RunJavaAsync starts.
    /// </summary>
    private readonly GarminTools _tools;
    /// <summary>
    /// Parent of the per-region work folders that WorkDirFor returns and that BuildAsync deletes.
    /// </summary>
    private readonly string _workRoot;

    /// <summary>Ausgabe von Splitter und mkgmap, fuer die Diagnose.</summary>
    public string LastLog { get; private set; } = "";

    public GarminMapBuilder(GarminTools tools, string workRoot) { _tools = tools; _workRoot = workRoot; }

    /// <summary>Argumente fuer den Splitter.</summary>
    public static IReadOnlyList<string> BuildSplitterArguments(string regionKey, IReadOnlyList<string> pbfFiles, string polygonFile, string outputDir)
    {
        // The first tile map ID is derived from the family ID, e.g. family 7400 gives 17400001.
        // --max-nodes caps the nodes per tile.
        var a = new List<string>
        {
            "--mapid=" + GarminMapNaming.FirstMapIdFor(regionKey).ToString(CultureInfo.InvariantCulture),
            "--max-nodes=1600000",
            "--output-dir=" + outputDir,
        };
        // With a null or empty polygon path, Splitter processes the whole input without cropping.
        if (!string.IsNullOrEmpty(polygonFile)) { a.Add("--polygon-file=" + polygonFile); }
        // Input files come after all options as plain positional arguments.
        a.AddRange(pbfFiles);
        return a;
    }

    /// <summary>Argumente fuer mkgmap mit der Standard-Siebung.</summary>
    public static IReadOnlyList<string> BuildMkgmapArguments(string regionKey, string regionDisplayName, bool driveOnLeft, string templateArgs, string typFile, string outputDir)
        => BuildMkgmapArguments(regionKey, regionDisplayName, driveOnLeft, templateArgs, typFile, outputDir, GarminMapQuality.Standard);

    /// <summary>Wie <see cref="BuildMkgmapArguments(string,string,bool,string,string,string)"/>, aber
    /// mit der gewaehlten Siebung (<see cref="QualityArguments"/>).</summary>
    public static IReadOnlyList<string> BuildMkgmapArguments(string regionKey, string regionDisplayName, bool driveOnLeft, string templateArgs, string typFile, string outputDir, GarminMapQuality quality)
    {
        // All three names fall back to a title made from the region key when the display name is
        // empty or not Latin-1, so none of these options is empty.
        var familyId = GarminMapNaming.FamilyIdFor(regionKey);
        var display = GarminMapNaming.DisplayNameFor(regionDisplayName, regionKey);
        var area = GarminMapNaming.AreaNameFor(regionDisplayName, regionKey);
        // --code-page=1252 and --lower-case must stay as exact strings, because AssertCodePage
        // throws when either is missing.
        var a = new List<string>
        {
            "--output-dir=" + outputDir,
            "--route",
            "--index",
            "--gmapsupp",
            "--code-page=1252",
            "--lower-case",
        };
        // Hausnummern nur ausserhalb des kompakten Profils
        if (quality != GarminMapQuality.Compact) { a.Add("--housenumbers"); }
        // The family ID feeds --family-id and the overview map name, e.g. TD7400. BuildAsync
        // writes the TYP file with the same ID, so both must be derived from the same key.
        a.AddRange(new[]
        {
            "--add-pois-to-areas",
            "--link-pois-to-ways",
            // Strassennamen aus dem Ziel- und Ausfahrt-Tag
            "--process-destination",
            "--process-exits",
            "--drive-on=" + (driveOnLeft ? "left" : "right"),
            "--family-id=" + familyId.ToString(CultureInfo.InvariantCulture),
            "--product-id=1",
            "--series-name=" + display,
            "--family-name=" + display,
            "--description=" + display,
            "--area-name=" + area,
            "--overview-mapname=TD" + familyId.ToString(CultureInfo.InvariantCulture),
            "--overview-mapnumber=" + GarminMapNaming.OverviewMapIdFor(regionKey).ToString(CultureInfo.InvariantCulture),
            "--copyright-message=(c) OpenStreetMap-Mitwirkende, ODbL",
        });
        // Quality options follow the fixed options. Standard contributes nothing, so mkgmap's own
        // level defaults apply there.
        a.AddRange(QualityArguments(quality));
        // -c makes mkgmap read further options and the tile list from Splitter's template.args.
        // The TYP file follows as an extra input.
        a.Add("-c");
        a.Add(templateArgs);
        // Without a requested style there is no TYP file, and the list ends after template.args.
        if (!string.IsNullOrEmpty(typFile)) { a.Add(typFile); }
        // The check runs on the complete list, so it also covers options added by
        // QualityArguments.
        AssertCodePage(a);
        return a;
    }

    /// <summary>Die mkgmap-Optionen der drei Siebungen.</summary>
    public static IReadOnlyList<string> QualityArguments(GarminMapQuality quality)
    {
        // Compact uses three detail levels down to resolution 18 with strong point reduction and
        // large minimum polygons. Detailed uses six levels with light reduction. Standard and any
        // other enum value return an empty array.
        switch (quality)
        {
            case GarminMapQuality.Compact:
                return new[]
                {
                    "--levels=0:24,1:21,2:18",
                    "--overview-levels=3:17,4:15,5:13",
                    "--reduce-point-density=4",
                    "--reduce-point-density-polygon=8",
                    "--min-size-polygon=16",
                };
            case GarminMapQuality.Detailed:
                return new[]
                {
                    "--levels=0:24,1:23,2:22,3:21,4:20,5:18",
                    "--overview-levels=6:17,7:15,8:13",
                    "--reduce-point-density=1.3",
                    "--min-size-polygon=4",
                };
            default:
                return new string[0];
        }
    }

    /// <summary>
    /// Throws InvalidOperationException if any argument that starts with "--" contains "unicode" in
    /// any letter case. It also throws if either required option is missing as an exact string.
    /// Arguments without the "--" prefix, such as file paths, are not checked for "unicode".
    /// </summary>
    internal static void AssertCodePage(IEnumerable<string> args)
    {
        // The input is materialized once because it is scanned three times.
        var a = args.ToList();
        if (a.Any(x => x.IndexOf("unicode", StringComparison.OrdinalIgnoreCase) >= 0 && x.StartsWith("--", StringComparison.Ordinal)))
        {
            throw new InvalidOperationException("--unicode ist verboten (XT2: \"Karten sind beschaedigt\").");
        }
        if (!a.Contains("--code-page=1252") || !a.Contains("--lower-case"))
        {
            throw new InvalidOperationException("--code-page=1252 und --lower-case sind Pflicht.");
        }
    }

    /// <summary>Grenz-Polygon im .poly-Format, um 0,02 Grad erweitert.</summary>
    public static string BoundsPolygon(double[] b, string name)
    {
        // Each vertex line holds three spaces, the longitude, three spaces and the latitude, with
        // six decimals. The invariant culture keeps a dot as the decimal separator.
        static string P(double x, double y)
            => "   " + x.ToString("0.000000", CultureInfo.InvariantCulture) + "   " + y.ToString("0.000000", CultureInfo.InvariantCulture);
        // Expects exactly minLon, minLat, maxLon and maxLat in that order.
        if (b == null || b.Length != 4) { throw new ArgumentException("Grenzen: minLon, minLat, maxLon, maxLat", nameof(b)); }
        // The margin widens every side, e.g. longitudes 10.0 to 11.0 become 9.98 to 11.02.
        var margin = 0.02;
        var west = b[0] - margin; var south = b[1] - margin;
        var east = b[2] + margin; var north = b[3] + margin;
        var sb = new StringBuilder();
        // The .poly layout is a name line, section "1", a closed ring (SW, SE, NE, NW, back to
        // SW), one END for the section and one END for the file.
        sb.Append(name).Append('\n');
        sb.Append("1\n");
        sb.Append(P(west, south)).Append('\n');
        sb.Append(P(east, south)).Append('\n');
        sb.Append(P(east, north)).Append('\n');
        sb.Append(P(west, north)).Append('\n');
        sb.Append(P(west, south)).Append('\n');
        sb.Append("END\nEND\n");
        return sb.ToString();
    }

    /// <summary>Arbeitsverzeichnis je Region.</summary>
    public string WorkDirFor(string regionKey) => Path.Combine(_workRoot, GarminMapNaming.Normalize(regionKey));

    /// <summary>
    /// Returns the path of the moved image. The steps run in this order: clean the work folder,
    /// write the optional polygon, run Splitter, check template.args, write the optional TYP file,
    /// run mkgmap, check the image, move it. The finally block removes the work folder after
    /// success, failure or cancellation.
    /// </summary>
    public async Task<string> BuildAsync(GarminMapRequest request, GarminRegionSource source,
                                          IReadOnlyList<string> pbfFiles, string outputDir,
                                          IProgress<GarminExportProgress>? progress, CancellationToken ct)
    {
        // Normalizing first makes the work folder, IDs and file name all use one key. Normalize
        // throws ArgumentException for blank or unusable keys.
        var key = GarminMapNaming.Normalize(request.RegionKey);
        var work = WorkDirFor(key);
        // Ein Neuanfang raeumt eventuelle Hinterlassenschaften
        GarminToolsProvider.TryDeleteDir(work);
        Directory.CreateDirectory(work);
        Directory.CreateDirectory(outputDir);
        try
        {
            string? bounds = null;
            // Cropping needs both the catalog flag and request bounds. If either is missing,
            // Splitter gets no polygon.
            if (source.CropToBounds && request.Bounds != null)
            {
                bounds = Path.Combine(work, "bounds.poly");
                File.WriteAllText(bounds, BoundsPolygon(request.Bounds, key));
            }
            var splitDir = Path.Combine(work, "tiles");
            Directory.CreateDirectory(splitDir);
            progress?.Report(new GarminExportProgress(GarminExportStage.Split, null, null) { RegionKey = key });
            // No tile callback is passed here, so only percent values in Splitter's output drive
            // the progress.
            await RunJavaAsync(_tools.SplitterJar, request.JavaMaxHeapMb,
                BuildSplitterArguments(key, pbfFiles, bounds, splitDir), splitDir, GarminExportStage.Split, key, progress, ct).ConfigureAwait(false);
            var templateArgs = Path.Combine(splitDir, "template.args");
            // Splitter writes template.args as its tile list; without it, mkgmap would have
            // nothing to compile.
            if (!File.Exists(templateArgs))
            {
                throw new GarminExportException(GarminExportError.BuildFailed, "splitter hat keine Kacheln erzeugt (template.args fehlt).");
            }
            string? typFile = null;
            if (request.Style != null)
            {
                // The file is named after the family ID, e.g. td7400.txt, and is written as ASCII.
                // The writer gets the same ID as --family-id.
                typFile = Path.Combine(work, "td" + GarminMapNaming.FamilyIdFor(key).ToString(CultureInfo.InvariantCulture) + ".txt");
                File.WriteAllText(typFile, GarminTypWriter.Write(request.Style, GarminMapNaming.FamilyIdFor(key)), Encoding.ASCII);
            }
            var mapDir = Path.Combine(work, "map");
            Directory.CreateDirectory(mapDir);
            progress?.Report(new GarminExportProgress(GarminExportStage.Build, null, null) { RegionKey = key });
            // Kacheln aus template.args zaehlen, fuer den Fortschritt
            int tilesTotal = CountTiles(templateArgs);
            // mkgmap also runs with splitDir as its working directory and writes into mapDir. Its
            // tile callback counts the finished eight-digit tile images there.
            await RunJavaAsync(_tools.MkgmapJar, request.JavaMaxHeapMb,
                BuildMkgmapArguments(key, request.RegionDisplayName, source.DriveOnLeft, templateArgs, typFile, mapDir, request.Quality),
                splitDir, GarminExportStage.Build, key, progress, ct,
                tilesTotal > 0 ? () => (CountBuiltTiles(mapDir), tilesTotal) : null).ConfigureAwait(false);
            var produced = Path.Combine(mapDir, "gmapsupp.img");
            // A missing image and one smaller than 64 KiB (65536 bytes) both count as a failed
            // build.
            if (!File.Exists(produced) || new FileInfo(produced).Length < 64 * 1024)
            {
                throw new GarminExportException(GarminExportError.BuildFailed, "mkgmap hat keine gmapsupp.img erzeugt.");
            }
            // Im Ausgabeordner entsteht nie eine halbe Karte
            var final = Path.Combine(outputDir, GarminMapNaming.FileNameFor(key));
            // Any existing file of the same name is removed first, because the two-argument
            // File.Move throws when the target exists.
            GarminToolsProvider.TryDelete(final);
            File.Move(produced, final);
            return final;
        }
        finally
        {
            // Runs on every exit path. On success the image has already been moved out of the work
            // folder.
            GarminToolsProvider.TryDeleteDir(work);
        }
    }

    /// <summary>
    /// The heap is at least 512 MB: 256 gives -Xmx512m, and 4096 gives -Xmx4096m. The JVM options
    /// come before -jar, and the tool arguments after the jar.
    /// </summary>
    private async Task RunJavaAsync(string jar, int heapMb, IReadOnlyList<string> args, string workDir,
                                     GarminExportStage stage, string regionKey, IProgress<GarminExportProgress>? progress, CancellationToken ct,
                                     Func<(int Done, int Total)>? tiles = null)
    {
        var argumentList = new List<string> { "-Xmx" + Math.Max(512, heapMb).ToString(CultureInfo.InvariantCulture) + "m", "-jar", jar };
        argumentList.AddRange(args);
        // The arguments are passed as one command string built by JoinArguments, so any spaces or
        // quotes in paths must be escaped there.
        var psi = new ProcessStartInfo(_tools.JavaExe, JoinArguments(argumentList))
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = workDir,
        };
        // Both output handlers write to this log and may run on different threads, hence the lock.
        // Appending stops once 200000 characters are reached, so the last accepted line can push
        // it slightly above.
        var log = new StringBuilder();
        void Line(string? line)
        {
            // A null line marks the end of one of the two streams.
            if (line == null) { return; }
            lock (log) { if (log.Length < 200000) { log.AppendLine(line); } }
            // Prozentangaben der Ausgabe als Fortschritt
            var match = Percent.Match(line);
            // Takes the first run of one to three digits followed by "%", capped at 100. For
            // example, "150%" reports 100. The line shown in progress is cut to 120 characters.
            var percent = match.Success ? Math.Min(100.0, double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)) : (double?)null;
            progress?.Report(new GarminExportProgress(stage, percent, line.Length > 120 ? line.Substring(0, 120) : line) { RegionKey = regionKey });
        }
        Process started;
        try
        {
            // A null return from Process.Start and a Win32Exception, such as a missing Java
            // executable, both become JavaNotStartable.
            started = Process.Start(psi) ?? throw new GarminExportException(GarminExportError.JavaNotStartable, "Java nicht startbar.");
        }
        catch (Win32Exception e)
        {
            throw new GarminExportException(GarminExportError.JavaNotStartable, "Java nicht startbar: " + e.Message, e);
        }
        using var proc = started;
        GarminChildProcessGuard.Attach(proc);
        proc.OutputDataReceived += (s, e) => Line(e.Data);
        proc.ErrorDataReceived += (s, e) => Line(e.Data);
        // Reading starts only after both handlers are attached, so no early output lines are lost.
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();
        // Kachel-Fortschritt etwa jede Sekunde
        int polls = 0;
        // Polls every 250 ms and checks for cancellation in each round.
        while (!proc.HasExited)
        {
            if (ct.IsCancellationRequested)
            {
                // Errors from Kill and WaitForExit are swallowed, so the caller sees the
                // cancellation exception.
                try { proc.Kill(); } catch (Exception) { }
                try { proc.WaitForExit(5000); } catch (Exception) { }
                ct.ThrowIfCancellationRequested();
            }
            await Task.Delay(250).ConfigureAwait(false);
            // Every fourth poll, about once a second, reports the tile ratio, e.g. 3 of 12 tiles
            // gives 25. It is capped at 99, so tile progress never reaches 100 before the process
            // ends.
            if (tiles != null && (++polls % 4) == 0)
            {
                var (done, total) = tiles();
                progress?.Report(new GarminExportProgress(stage, Math.Min(99, 100.0 * done / total), done + "/" + total) { RegionKey = regionKey, TilesDone = done, TilesTotal = total });
            }
        }
        // The parameterless WaitForExit also waits until the redirected streams are drained, so
        // LastLog holds the complete output.
        proc.WaitForExit();
        LastLog = log.ToString();
        // This check runs for both tools when the exit code is 0. A log containing the warning
        // fails the build even though the tool reported success.
        if (proc.ExitCode == 0 && LastLog.IndexOf("routing may not work", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // mkgmap endet auch bei unvollstaendigem Routing mit Code 0.
            throw new GarminExportException(GarminExportError.BuildFailed,
                "mkgmap: Routing unvollstaendig (\"routing may not work\").");
        }
        if (proc.ExitCode != 0)
        {
            // Only the last 2000 characters of the log go into the exception message.
            var tail = LastLog.Length > 2000 ? LastLog.Substring(LastLog.Length - 2000) : LastLog;
            throw new GarminExportException(GarminExportError.BuildFailed,
                Path.GetFileName(jar) + " endete mit Code " + proc.ExitCode + ":\n" + tail);
        }
    }

    /// <summary>
    /// Shared by every output line of every run. It is declared as static to avoid rebuilding the
    /// regex per line.
    /// </summary>
    private static readonly Regex Percent = new Regex(@"(\d{1,3})%", RegexOptions.CultureInvariant);

    /// <summary>Kacheln in der vom Splitter erzeugten template.args (input-file: ...).</summary>
    internal static int CountTiles(string templateArgs)
    {
        // Counts lines that start with "input-file:" after leading whitespace, ignoring letter
        // case. An IOException gives 0.
        try { return File.ReadAllLines(templateArgs).Count(l => l.TrimStart().StartsWith("input-file:", StringComparison.OrdinalIgnoreCase)); }
        catch (IOException) { return 0; }
    }

    /// <summary>Fertig geschriebene Kachel-Bilder (achtstellige Namen) im Kartenverzeichnis.</summary>
    internal static int CountBuiltTiles(string mapDir)
    {
        try
        {
            // Only names of exactly eight digits count, so 17400001.img counts and gmapsupp.img
            // does not. A missing folder, an IOException or an UnauthorizedAccessException gives
            // 0.
            return Directory.Exists(mapDir) ? Directory.GetFiles(mapDir, "*.img").Count(f => { var n = Path.GetFileNameWithoutExtension(f); return n.Length == 8 && n.All(char.IsDigit); }) : 0;
        }
        catch (IOException) { return 0; }
        catch (UnauthorizedAccessException) { return 0; }
    }

    /// <summary>Setzt die Befehlszeile nach den Windows-Regeln fuer Anfuehrungszeichen und
    /// Backslashes zusammen.</summary>
    internal static string JoinArguments(IEnumerable<string> args)
    {
        // An argument without spaces, tabs or quotes is copied bare, and an empty one becomes "".
        // Backslashes are doubled only before a quote or the closing quote. For example, a\"b
        // becomes "a\\\"b" and C:\my dir\ becomes "C:\my dir\\".
        var sb = new StringBuilder();
        foreach (string arg in args)
        {
            if (sb.Length > 0) { sb.Append(' '); }
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                sb.Append(arg);
                continue;
            }
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                if (c == '"') { sb.Append('\\', backslashes * 2 + 1); sb.Append('"'); backslashes = 0; continue; }
                sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
        }
        return sb.ToString();
    }
}
