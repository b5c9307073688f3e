/*
 * Drives an external MTP helper executable on macOS, one child process per operation, and turns
 * its JSON-line output into device, storage and file records or into exceptions. The public
 * operations build argument arrays for Run. Run holds a shared lock, collects stdout lines and
 * stderr text, and enforces an optional timeout by killing the process. Check and MapError
 * translate nonzero exit codes into GarminExportException or OperationCanceledException. The Parse
 * methods read lines starting with '{' as JSON objects and skip all others. StartWatch instead
 * starts a long-running process outside the lock and passes arrival and removal events to a
 * callback.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using DorsaTia.GarminExport;

namespace DorsaTia.App.Services.Garmin;

// Swift-MTP-Helfer (Native/garmin-mtp): Zugriffsweg auf MTP-Geraete unter macOS.
// Jeder Aufruf ist genau ein Prozess, keine Langzeit-Handles.
internal static class MacMtpHelper
{
   /// <summary>
   /// Serializes every Run call across threads, so a second helper call waits until the first
   /// process has exited and its output has been read.
   /// </summary>
   private static readonly object Gate = new();

   /// <summary>
   /// ExitCode is ExitKilled after a timeout whatever the process reported; Lines holds every
   /// stdout line in order, and Error holds the collected stderr text.
   /// </summary>
   internal sealed record Result(int ExitCode, IReadOnlyList<string> Lines, string Error);

   /// Ueberschreibbar ueber DORSATIA_GARMIN_MTP_HELPER; sonst neben der Anwendung: garmin-mtp.
   public const string HelperEnvironmentVariable = "DORSATIA_GARMIN_MTP_HELPER";
   public const string HelperFileName = "garmin-mtp";

   // Substitutionspunkt fuer Tests
   internal static string? HelperPathForTests;

   /// <summary>
   /// Lookup order is test override, then environment variable, then the file next to the
   /// application; a set override or a non-blank variable pointing to a missing file yields null
   /// rather than falling through to the next source.
   /// </summary>
   public static string? HelperPath
   {
      get
      {
         var overridePath = HelperPathForTests;
         if(overridePath != null) return File.Exists(overridePath) ? overridePath : null;
         var env = Environment.GetEnvironmentVariable(HelperEnvironmentVariable);
         if(!string.IsNullOrWhiteSpace(env)) return File.Exists(env) ? env : null;
         var bundled = Path.Combine(AppContext.BaseDirectory, HelperFileName);
         return File.Exists(bundled) ? bundled : null;
      }
   }

   public static bool IsAvailable => OperatingSystem.IsMacOS() && HelperPath != null;

   public static IReadOnlyList<MacMtpDeviceInfo> ListDevices()
   {
      // No Check here, so a nonzero exit returns whatever device lines were printed, possibly
      // none, instead of throwing.
      var r = Run(["list-devices"], TimeSpan.FromSeconds(15));
      return ParseDevices(r.Lines);
   }

   public static IReadOnlyList<MacMtpStorageInfo> Storages(string deviceId)
   {
      // Check throws before parsing on any nonzero exit; name is null, so messages carry only the
      // detail.
      var r = Check(Run(["storages", "--device", deviceId], TimeSpan.FromSeconds(60)), null);
      return ParseStorages(r.Lines);
   }

   public static IReadOnlyList<GarminFileEntry> List(string deviceId, uint storage, int depth)
   {
      // Storage goes as fixed-width hex and depth in invariant-culture digits, so the arguments do
      // not depend on the current culture.
      var r = Check(Run(["ls", "--device", deviceId, "--storage", Hex(storage),
                         "--depth", depth.ToString(System.Globalization.CultureInfo.InvariantCulture)], TimeSpan.FromMinutes(10)), null);
      return ParseEntries(r.Lines);
   }

   /// false wenn die Datei nicht existiert (not_found); Infrastrukturfehler als GarminExportException.
   public static bool Get(string deviceId, uint storage, string name, string localPath)
   {
      // Exit code 6 removes any partly written local file and reports false; every other nonzero
      // exit throws via Check.
      var r = Run(["get", "--device", deviceId, "--storage", Hex(storage), "--name", name, "--out", localPath], TimeSpan.FromMinutes(30));
      if(r.ExitCode == ExitNotFound) { TryDelete(localPath); return false; }
      Check(r, name);
      return true;
   }

   public static void Delete(string deviceId, uint storage, string name)
   {
      var r = Run(["delete", "--device", deviceId, "--storage", Hex(storage), "--name", name], TimeSpan.FromMinutes(2));
      // Deleting a file that is already absent counts as success.
      if(r.ExitCode == ExitNotFound) return;
      Check(r, name);
   }

   public static void Put(string deviceId, uint storage, string localPath, string name,
                          IProgress<long>? progress, CancellationToken ct)
   {
      // Checked once before the process starts; cancellation after that goes through the token
      // registration inside Run, which closes stdin.
      ct.ThrowIfCancellationRequested();
      // --cancel-on-eof: Helfer kehrt bei geschlossener stdin-Pipe ab, auch wenn die App-Seite
      // nach Timeout/Crash stehen bleibt — kein verwaister MTP-Schreibvorgang mit Sperre.
      var r = Run(["put", "--device", deviceId, "--storage", Hex(storage), "--file", localPath, "--name", name,
                    "--cancel-on-eof"],
                   null, line =>
      {
         // Only lines carrying a numeric progress byte count are reported, and every line is still
         // kept in Lines; put runs without a timeout.
         var bytes = TryParseProgress(line);
         if(bytes is { } b) progress?.Report(b);
      }, ct);
      // ExitCancelled auch ausserhalb des Token-Pfads: der Helfer meldet User-Cancel ebenso bei
      // geschlossener stdin-Pipe; sonst ware die Exception-Art von Timing und Out-Pfad-Zustand abhaengig.
      if(r.ExitCode == ExitCancelled || (ct.IsCancellationRequested && r.ExitCode != 0))
         throw new OperationCanceledException(ct);
      // An I/O exit becomes DeviceGone only when a fresh listing lacks this device id; a failing
      // listing counts as empty, so the device is then treated as gone.
      if(r.ExitCode == ExitIo && !ListDevicesSafe().Any(d => d.Id == deviceId))
         throw new GarminExportException(GarminExportError.DeviceGone, "Geraet nicht mehr verbunden: " + name);
      Check(r, name);
   }

   private static IReadOnlyList<MacMtpDeviceInfo> ListDevicesSafe()
   {
      // Swallows every exception so that the error classification in Put cannot itself throw from
      // the listing.
      try { return ListDevices(); } catch(Exception) { return Array.Empty<MacMtpDeviceInfo>(); }
   }

   /// null bei fehlendem Helfer. 'onEvent(true/false)' bei Garmin angekommen/abgezogen.
   /// watch meldet Ereignisse auf eigenem Thread — Aufrufer marshalt selbst.
   public static Process? StartWatch(Action<bool> onEvent)
   {
      // The caller owns the returned running process and is responsible for stopping and disposing
      // it.
      var path = HelperPath;
      if(path == null || !OperatingSystem.IsMacOS()) return null;
      var psi = NewStartInfo(path, ["watch"]);
      var p = new Process { StartInfo = psi, EnableRaisingEvents = true };
      p.OutputDataReceived += (_, e) =>
      {
         // Lines that are not arrived or removed events, including the null sent at end of stream,
         // are ignored.
         var ev = TryParseEvent(e.Data);
         if(ev != null) onEvent(ev.Value);
      };
      // stderr is read and discarded so the redirected pipe cannot fill up and stall the helper.
      p.ErrorDataReceived += (_, _) => { };
      p.Start();
      p.BeginOutputReadLine();
      p.BeginErrorReadLine();
      return p;
   }

   private static ProcessStartInfo NewStartInfo(string path, IEnumerable<string> args)
   {
      // stdin is redirected for every process so that closing it can act as a stop signal;
      // ArgumentList passes each argument separately, so names with spaces need no quoting.
      var psi = new ProcessStartInfo(path) { UseShellExecute = false, RedirectStandardOutput = true,
                                              RedirectStandardError = true, RedirectStandardInput = true,
                                              CreateNoWindow = true };
      foreach(var a in args) psi.ArgumentList.Add(a);
      return psi;
   }

   private static Result Run(string[] args, TimeSpan? timeout, Action<string>? onLine = null,
                             CancellationToken ct = default)
   {
      var path = HelperPath ?? throw new GarminExportException(GarminExportError.TransferFailed, "MTP-Helfer garmin-mtp fehlt");
      lock(Gate)
      {
         using var p = new Process { StartInfo = NewStartInfo(path, args) };
         var lines = new List<string>();
         var err = new StringBuilder();
         // stderr arrives on another thread, hence the lock on err both here and when it is read
         // after exit.
         p.ErrorDataReceived += (_, e) => { if(e.Data != null) { lock(err) { err.AppendLine(e.Data); } } };
         p.Start();
         p.BeginErrorReadLine();
         // Cancel: stdin schliessen -> Helfer kehrt bei geschlossener stdin-Pipe ab;
         // zusaetzlich hartes Kill nach Pipe-Timeout, falls der Helfer nicht reagiert
         using var reg = ct.Register(() =>
         {
            // Closing stdin is the cancel signal, and put passes --cancel-on-eof so the helper can
            // react to it.
            try { p.StandardInput.Close(); } catch(Exception) { }
            // Warten auf das Prozessende darf den aufrufenden Thread nicht blockieren
            ThreadPool.QueueUserWorkItem(_ =>
            {
               // The process is killed only if it is still running 20 seconds after stdin was
               // closed.
               try { if(!p.WaitForExit(20000)) p.Kill(); } catch(Exception) { }
            });
         });
         var timedOut = false;
         // One-shot timer: it fires once after the timeout, and its period is infinite.
         var timer = timeout is { } to
            ? new Timer(_ =>
         {
            // The flag replaces the real exit code with ExitKilled, so a timeout maps to
            // GarminExportError.TransferTimeout rather than whatever code the killed process reports.
            timedOut = true;
            // Killing the process closes its stdout, so ReadLine returns null and the read loop
            // ends.
            try { p.Kill(); } catch(Exception) { }
         }, null, to, Timeout.InfiniteTimeSpan) : null;
         try
         {
            string? l;
            // stdout is read synchronously on the calling thread, and the loop ends only when the
            // process closes stdout.
            while((l = p.StandardOutput.ReadLine()) != null)
            {
               lines.Add(l);
               onLine?.Invoke(l);
            }
            // The parameterless wait also lets the asynchronous stderr handler finish, so err is
            // complete before it is read below.
            p.WaitForExit();
         }
         finally
         {
            // Disposing stops a timer that has not fired yet; if it already fired, timedOut stays
            // set.
            timer?.Dispose();
         }
         string error;
         lock(err)
            error = err.ToString();
         // For example, a put stopped by the timer returns 137 here, which MapError turns into
         // TransferTimeout.
         return new Result(timedOut ? ExitKilled : p.ExitCode, lines, error);
      }
   }

   private static Result Check(Result r, string? name)
   {
      // Returns the result unchanged on success so that calls can be chained, as in Storages.
      if(r.ExitCode == 0) return r;
      throw MapError(r.ExitCode, r.Error, name);
   }

   /// <summary>
   /// These values, together with the literal codes in MapError, must match the exit codes of the
   /// helper.
   /// </summary>
   internal const int ExitCancelled = 5, ExitNotFound = 6, ExitIo = 10, ExitKilled = 137;

   /// <summary>
   /// For example, 65537 becomes "0x00010001".
   /// </summary>
   internal static string Hex(uint storage) => "0x" + storage.ToString("x8", System.Globalization.CultureInfo.InvariantCulture);

   // Swift AppError.exit-Codes -> GarminExportError (Vertrag zusammen mit Swift-Seite pflegen!)
   internal static Exception MapError(int exitCode, string? stderr, string? name)
   {
      // For example, exit 4 with a last stderr line {"error":"busy","message":"locked"} and name
      // "a.fit" gives "MTP: a.fit: busy: locked".
      var detail = ParseErrorMessage(stderr) ?? ("garmin-mtp Exit " + exitCode);
      var where = string.IsNullOrEmpty(name) ? detail : name + ": " + detail;
      // Any code not listed, including 1 and 2, maps to GarminExportError.Unknown.
      return exitCode switch
      {
         3 => new GarminExportException(GarminExportError.DeviceGone, "Geraet nicht mehr verbunden - " + where),
         ExitCancelled => new OperationCanceledException(where),
         7 => new GarminExportException(GarminExportError.TargetExists, "Zieldatei existiert bereits - " + where),
         8 => new GarminExportException(GarminExportError.ForbiddenFileName, "Zugriff verweigert - " + where),
         9 => new GarminExportException(GarminExportError.NotEnoughSpace, "Kein Platz - " + where),
         ExitKilled => new GarminExportException(GarminExportError.TransferTimeout, "MTP: Zeitueberschreitung - " + where),
         4 or ExitNotFound or ExitIo or 11
            => new GarminExportException(GarminExportError.TransferFailed, "MTP: " + where),
         _ => new GarminExportException(GarminExportError.Unknown, "MTP: " + where)
      };
   }

   internal static string? ParseErrorMessage(string? stderr)
   {
      if(string.IsNullOrWhiteSpace(stderr)) return null;
      // Searches from the last line backward, so the last JSON object with a message wins; if
      // there is none, the whole trimmed stderr is returned.
      foreach(var l in stderr.Split('\n').Reverse())
      {
         var o = TryParse(l);
         if(o != null && o.Value.TryGetProperty("message", out var m))
         {
            var code = o.Value.TryGetProperty("error", out var c) ? c.GetString() : null;
            return (code != null ? code + ": " : "") + m.GetString();
         }
      }
      return stderr.Trim();
   }

   internal static IReadOnlyList<MacMtpDeviceInfo> ParseDevices(IEnumerable<string> lines)
   {
      var result = new List<MacMtpDeviceInfo>();
      foreach(var l in lines)
      {
         var o = TryParse(l);
         if(o == null) continue;
         var id = Str(o.Value, "id");
         // Entries without a non-empty string id are dropped; a missing vendor or product becomes
         // 0, a missing name "Garmin" and a missing serial an empty string.
         if(id == null || id.Length == 0) continue;
         result.Add(new MacMtpDeviceInfo(id, Int(o.Value, "vendor"), Int(o.Value, "product"),
                                         Str(o.Value, "name") ?? "Garmin", Str(o.Value, "serial") ?? ""));
      }
      return result;
   }

   internal static IReadOnlyList<MacMtpStorageInfo> ParseStorages(IEnumerable<string> lines)
   {
      var result = new List<MacMtpStorageInfo>();
      foreach(var l in lines)
      {
         var o = TryParse(l);
         if(o == null) continue;
         // A line whose id does not fit a uint32 is skipped; the garmin flag is set only for a
         // literal JSON true.
         if(o.Value.TryGetProperty("id", out var idEl) && idEl.TryGetUInt32(out var sid))
            result.Add(new MacMtpStorageInfo(sid, Int(o.Value, "type"), Long(o.Value, "max"), Long(o.Value, "free"),
               Str(o.Value, "description") ?? "", Str(o.Value, "label") ?? "",
               o.Value.TryGetProperty("garmin", out var gm) && gm.ValueKind == JsonValueKind.True));
      }
      return result;
   }

   // Pfade normalisieren: Backslash-Separator, nur Garmin\-Subtree, Verzeichnisse mit abschliessendem Backslash
   internal static IReadOnlyList<GarminFileEntry> ParseEntries(IEnumerable<string> lines)
   {
      var result = new List<GarminFileEntry>();
      foreach(var l in lines)
      {
         var o = TryParse(l);
         if(o == null) continue;
         var path = Str(o.Value, "path");
         // Keeps only paths under Garmin\ and drops any path with a .. segment in the middle or at
         // the end.
         if(path == null || path.Length == 0 || !path.StartsWith(@"Garmin\", StringComparison.Ordinal)
            || path.Contains(@"\..\") || path.EndsWith(@"\..", StringComparison.Ordinal)) continue;
         var isDir = o.Value.TryGetProperty("folder", out var fl) && fl.ValueKind == JsonValueKind.True;
         if(isDir && !path.EndsWith(@"\", StringComparison.Ordinal)) path += @"\";
         // Folders and files without a numeric size get size -1; for example,
         // {"path":"Garmin\\Apps","folder":true} becomes "Garmin\Apps\" with size -1.
         result.Add(new GarminFileEntry(path, isDir ? -1 : Long(o.Value, "size", -1)));
      }
      return result;
   }

   internal static long? TryParseProgress(string? line)
   {
      var o = TryParse(line);
      if(o != null && o.Value.TryGetProperty("progress", out var p) && p.TryGetInt64(out var b)) return b;
      return null;
   }

   internal static bool? TryParseEvent(string? line)
   {
      var o = TryParse(line);
      // Any other event value, or a missing or non-string one, gives null.
      return (o != null ? Str(o.Value, "event") : null) switch { "arrived" => true, "removed" => false, _ => null };
   }

   private static JsonElement? TryParse(string? line)
   {
      // The quick check for '{' avoids throwing parse exceptions on plain-text lines.
      if(string.IsNullOrWhiteSpace(line) || line.TrimStart()[0] != '{') return null;
      try
      {
         using var doc = JsonDocument.Parse(line);
         // Clone is required because the document is disposed when the using block ends;
         // non-object roots are rejected.
         return doc.RootElement.ValueKind == JsonValueKind.Object ? doc.RootElement.Clone() : null;
      }
      catch(JsonException) { return null; } // HTML-/Stacktrace-Antworten u.ae. ignorieren
   }

   private static string? Str(JsonElement o, string name) => o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
   private static int Int(JsonElement o, string name) => o.TryGetProperty(name, out var v) && v.TryGetInt32(out var i) ? i : 0;
   /// <summary>
   /// Unsigned values beyond the long range clamp to long.MaxValue; fractional numbers and
   /// non-number kinds give the fallback.
   /// </summary>
   private static long Long(JsonElement o, string name, long fallback = 0) =>
      !o.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.Number ? fallback :
      v.TryGetInt64(out var l) ? l : v.TryGetUInt64(out var u) ? (long)Math.Min(u, long.MaxValue) : fallback;

   /// <summary>
   /// Failures to delete are ignored, so an already-missing or locked file does not raise.
   /// </summary>
   private static void TryDelete(string p) { try { if(File.Exists(p)) File.Delete(p); } catch(Exception) { } }
}
