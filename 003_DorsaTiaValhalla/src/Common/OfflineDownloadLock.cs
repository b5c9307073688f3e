using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Common.Downloads
{
    /// <summary>
    /// Cross-process download lock of one region folder. Programs that share an offline-maps root
    /// must not write the same ".part" file at once: the lock is a file created exclusively in the
    /// region folder, holding who downloads (app, machine, process) and a heartbeat. A lock whose
    /// process is gone (same machine) or whose heartbeat is older than <see cref="StaleAfter"/> is
    /// taken over.
    /// </summary>
    public sealed class OfflineDownloadLock : IDisposable
    {
        public const string LockFileName = ".download.lock";

        /// <summary>A holder that has not beaten for this long counts as gone.</summary>
        public static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(10);

        /// <summary>Id of this program, written into the lock.</summary>
        public static string AppId { get; set; }

        readonly string _path;
        readonly OfflineDownloadHolder _holder;
        bool _disposed;

        OfflineDownloadLock(string path, OfflineDownloadHolder holder)
        {
            _path = path;
            _holder = holder;
        }

        /// <summary>
        /// Takes the lock of <paramref name="dir"/>. Returns null when a live holder has it; that
        /// holder is handed out in <paramref name="holder"/> (null when it could not be read).
        /// </summary>
        public static OfflineDownloadLock TryAcquire(string dir, out OfflineDownloadHolder holder)
        {
            holder = null;
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, LockFileName);
            // Second pass only after a stale lock was removed.
            for (int pass = 0; pass < 2; pass++)
            {
                var mine = new OfflineDownloadHolder
                {
                    App = AppId ?? string.Empty,
                    Pid = Environment.ProcessId,
                    Machine = Environment.MachineName,
                    BeatUtc = DateTime.UtcNow,
                    Token = Guid.NewGuid().ToString("N"),
                };
                try
                {
                    using (var fs = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                    {
                        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(mine));
                        fs.Write(bytes, 0, bytes.Length);
                    }
                    return new OfflineDownloadLock(path, mine);
                }
                catch (IOException) when (File.Exists(path))
                {
                    holder = ReadHolder(path);
                    if (holder != null && !IsStale(holder)) return null;
                    // Unreadable lock files only count as stale once they are old, since the
                    // holder may be writing it just now.
                    if (holder == null && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < TimeSpan.FromSeconds(5))
                        return null;
                    try { File.Delete(path); } catch { return null; }
                    holder = null;
                }
            }
            return null;
        }

        /// <summary>Heartbeat: shows other processes that the holder is still downloading.</summary>
        public void Beat()
        {
            if (_disposed) return;
            try
            {
                _holder.BeatUtc = DateTime.UtcNow;
                // Only the own lock is refreshed; a lock taken over by someone else stays theirs.
                var current = ReadHolder(_path);
                if (current == null || !current.IsSame(_holder)) return;
                File.WriteAllText(_path, JsonSerializer.Serialize(_holder), new UTF8Encoding(false));
            }
            catch { }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                var current = ReadHolder(_path);
                if (current != null && current.IsSame(_holder)) File.Delete(_path);
            }
            catch { }
        }

        static OfflineDownloadHolder ReadHolder(string path)
        {
            try
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(fs, Encoding.UTF8);
                return JsonSerializer.Deserialize<OfflineDownloadHolder>(reader.ReadToEnd());
            }
            catch { return null; }
        }

        static bool IsStale(OfflineDownloadHolder holder)
        {
            if (DateTime.UtcNow - holder.BeatUtc > StaleAfter) return true;
            // The process can only be checked on the same machine.
            if (!string.Equals(holder.Machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return false;
            if (holder.Pid == Environment.ProcessId) return false;
            try
            {
                using var process = Process.GetProcessById(holder.Pid);
                return process.HasExited;
            }
            catch (ArgumentException) { return true; }
            catch { return false; }
        }
    }

    /// <summary>Who holds a region's download lock.</summary>
    public sealed class OfflineDownloadHolder
    {
        [JsonPropertyName("app")]
        public string App { get; set; }

        [JsonPropertyName("pid")]
        public int Pid { get; set; }

        [JsonPropertyName("machine")]
        public string Machine { get; set; }

        [JsonPropertyName("beatUtc")]
        public DateTime BeatUtc { get; set; }

        /// <summary>Tells two locks of the same process apart.</summary>
        [JsonPropertyName("token")]
        public string Token { get; set; }

        /// <summary>Name for the user: the app id, else the process number.</summary>
        [JsonIgnore]
        public string DisplayName => string.IsNullOrEmpty(App)
            ? "PID " + Pid.ToString(CultureInfo.InvariantCulture)
            : App;

        internal bool IsSame(OfflineDownloadHolder other) =>
            other != null && string.Equals(Token, other.Token, StringComparison.Ordinal);
    }
}
