/*
 * Guards a named work area across processes by keeping an exclusively opened file under
 * rootFolder\locks, and inside this process by reference counting. A static table, guarded by one
 * lock object, maps each full lock path to its open stream and a count. Repeated Acquire calls for
 * one path share that stream, and the file closes when the last instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DorsaTia.GarminExport
{
    // Datei-Sperre je Arbeitsbereich: verhindert, dass zwei Prozesse denselben
    // Arbeitsordner gleichzeitig bearbeiten. Die Sperre liegt bei einer exklusiv
    // geoeffneten Datei nur waehrend des Prozesslebens; so endet sie auch bei Absturz.
    public sealed class GarminWorkLock : IDisposable
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<string, Holder> held =
            new Dictionary<string, Holder>(StringComparer.OrdinalIgnoreCase);

        private readonly string _path;
        private bool _disposed;

        private GarminWorkLock(string path) { _path = path; }

        public static GarminWorkLock Acquire(string rootFolder, string name)
        {
            string dir = Path.Combine(rootFolder, "locks");
            Directory.CreateDirectory(dir);
            var safe = new StringBuilder();
            foreach (char c in name)
                safe.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            // Characters other than letters, digits, '-' and '_' become '_', so "a/b c" maps to
            // "a_b_c.lock".
            string path = Path.GetFullPath(Path.Combine(dir, safe + ".lock"));

            lock (gate)
            {
                // This process already holds the file, so only the count rises. Opening it again
                // with FileShare.None would collide with our own stream.
                if (held.TryGetValue(path, out Holder h))
                {
                    h.Count++;
                    return new GarminWorkLock(path);
                }
                FileStream fs;
                try
                {
                    // The open stream with FileShare.None is the lock itself; nothing is ever
                    // written to it. OpenOrCreate leaves an existing file in place.
                    fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite,
                                        FileShare.None, 1, FileOptions.None);
                }
                catch (IOException ex) when (IsLockConflict(ex))
                {
                    // Only sharing or lock violations reach this handler and report another
                    // holder. Any other IO failure falls through to the next catch.
                    throw new GarminExportException(
                        GarminExportError.BuildInProgressElsewhere,
                        "Wird gerade von einer anderen Anwendung bearbeitet: " + name, ex);
                }
                catch (IOException ex)
                {
                    throw new GarminExportException(
                        GarminExportError.Unknown, "Sperrdatei nicht anlegbar: " + name + " - " + ex.Message, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new GarminExportException(
                        GarminExportError.Unknown, "Sperrdatei ohne Zugriff: " + name, ex);
                }
                // The entry is added only after the open succeeds, so a failed Acquire leaves the
                // table unchanged.
                held[path] = new Holder { Stream = fs, Count = 1 };
                return new GarminWorkLock(path);
            }
        }

        // IOException.HResult traegt den Win32-Fehler als unteren Wert:
        // ERROR_SHARING_VIOLATION (32) und ERROR_LOCK_VIOLATION (33) bedeuten,
        // dass die Lock-Datei von einem anderen Prozess exklusiv gehalten wird.
        internal static bool IsLockConflict(IOException ex)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The Win32 code sits in the low word; a sharing violation, for example, arrives
                // as 0x80070020, whose low word is 32.
                int win32 = ex.HResult & 0xFFFF;
                return win32 == 32 || win32 == 33;
            }
            // Unter Unix meldet eine belegte Datei EWOULDBLOCK/EAGAIN (11 bzw. 35).
            switch (ex.HResult & 0xFFFF)
            {
                case 11:
                case 35:
                    return true;
            }
            return ex.HResult == 11
                || ex.HResult == 35;
        }

        /// <summary>
        /// Repeated calls on one instance do nothing. The stream closes only when the path's count
        /// reaches zero, and errors during close are swallowed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            lock (gate)
            {
                if (!held.TryGetValue(_path, out Holder h)) return;
                if (--h.Count > 0) return;
                held.Remove(_path);
                try { h.Stream.Dispose(); }
                catch (Exception) { /* beim Freigeben ignorieren */ }
            }
        }

        private sealed class Holder
        {
            public FileStream Stream;
            public int Count;
        }

        // Sperrt den Arbeitsbereich einer Region ueber deren normalisierten Namen.
        public static GarminWorkLock ForRegion(string rootFolder, string regionKey)
        {
            // The key goes through GarminMapNaming.Normalize and then gets the "region-" prefix,
            // so keys that normalise alike share one lock.
            return Acquire(rootFolder, "region-" + GarminMapNaming.Normalize(regionKey));
        }
    }
}
