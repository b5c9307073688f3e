/*
 * Reports Garmin USB device arrival and removal to GarminExportManager.Current. StartOnce picks
 * one event source per platform: on Windows, a WndProc hook plus a USB device notification.
 * Elsewhere it uses FileSystemWatchers on the mount roots, with the garmin-mtp helper added on
 * macOS. When none of these can be set up, a timer runs Tick instead. The hook, watchers and
 * helper go through OnPlatformEvent, and polling goes through Tick; both check disposed and the
 * needed gate before calling changed. One static instance is kept, and StopRunning disposes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using MediaDevices;
using Avalonia.Threading;
using DorsaTia.GarminExport;
using static Avalonia.Controls.Win32Properties;

namespace DorsaTia.App.Services.Garmin;

/// <summary>
/// Erkennung angeschlossener Garmin-USB-Geraete - ohne Polling:
///   Windows    USB-Geraeteereignisse (WM_DEVICECHANGE)
///   macOS      FSEvents via FileSystemWatcher, MTP-Helfer (garmin-mtp)
///   Linux      FileSystemWatcher auf /media/$USER und /run/media/$USER
/// Ist keine dieser Quellen verfuegbar, faellt der Watcher auf Intervall-Polling zurueck.
/// </summary>
public sealed class GarminDeviceWatcher : IDisposable
{
    /// <summary>Polling-Intervall im Rueckfallbetrieb.</summary>
    public static readonly TimeSpan Interval =
        OperatingSystem.IsWindows() ? TimeSpan.FromSeconds(6) : TimeSpan.FromSeconds(3);

    /// <summary>Aktive Ereignisquelle (fuer das Log).</summary>
    internal string Mode { get; private set; } = "none";

    /// <summary>
    /// Die Uhr wird nur abgefragt, solange keine Uebertragung laeuft und die
    /// App eine Geraeteabfrage braucht.
    /// </summary>
    internal static bool NeededByApp() =>
        !GarminExportManager.TransferRunning && GarminExportManager.Current.NeedsDeviceQuery;

    /// <summary>
    /// Set by StartOnce; while it is non-null, further StartOnce calls return at once, and
    /// StopRunning clears it so a later call builds a new instance.
    /// </summary>
    private static GarminDeviceWatcher? running;

    /// <summary>
    /// Returns the identifiers visible right now; only Tick uses it, comparing each result with the
    /// previous one.
    /// </summary>
    private readonly Func<IReadOnlyCollection<string>> probe;
    private readonly Action<bool> changed;          // true = Geraet angekommen, false = entfernt
    private readonly Func<bool> needed;             // wird die Uhr gerade gebraucht?
    private Timer? timer;
    private Action? unhook;                         // WndProc-Haken entfernen
    /// <summary>
    /// Stopped in Dispose by closing its standard input, and killed if it has not exited within two
    /// seconds.
    /// </summary>
    private Process? mtpWatch;                      // garmin-mtp watch (macOS)

    internal GarminDeviceWatcher(Func<IReadOnlyCollection<string>> probe, Action<bool> changed, Func<bool> needed)
    {
        this.probe = probe;
        this.changed = changed;
        this.needed = needed;
    }

    /// <summary>Startet den Watcher genau einmal (idempotent).</summary>
    public static void StartOnce(TopLevel mainWindow)
    {
        // Only the first call does anything until StopRunning resets the instance.
        if (running != null) return;

        // The callback posts to the UI dispatcher because timer and watcher events arrive on
        // background threads, so OnUsbChanged runs on the UI thread.
        var w = new GarminDeviceWatcher(Probe, arrived =>
        {
            Dispatcher.UIThread.Post(() => GarminExportManager.Current.OnUsbChanged(arrived));
        }, NeededByApp);
        // Assigned before any hook is tried, so StopRunning can dispose the instance even while it
        // is still waiting for the window to open.
        running = w;

        // If the window already has a native handle but hooking fails, the folder branch is
        // skipped because it needs a non-Windows platform, and the code falls through to polling.
        if (OperatingSystem.IsWindows() && mainWindow != null
            && w.TryHookWindows(mainWindow))
        {
            w.Mode = "wm_devicechange";
        }
        else if (OperatingSystem.IsWindows()
                 && mainWindow is Window win && mainWindow.TryGetPlatformHandle() == null)
        {
            // Avalonia erzeugt das native Fenster beim ersten Zeigen - daher
            // einhaengen, sobald das Fenster geoeffnet ist; bis dahin steht
            // "wartet" im Log.
            w.Mode = "wm_devicechange (wartet auf Fenster)";
            // Declared before assignment so the handler can unsubscribe itself and run at most
            // once.
            EventHandler? opened = null;
            opened = (_, _) =>
            {
                win.Opened -= opened!;
                if (w.disposed) return;        // Watcher wurde inzwischen gestoppt
                if (w.TryHookWindows(win)) w.Mode = "wm_devicechange";
                else w.StartPolling();
                Trace.WriteLine($"GarminDeviceWatcher: Quelle {w.Mode}", "Info");
            };
            win.Opened += opened;
        }
        else if (!OperatingSystem.IsWindows() && w.TryWatchFolders(MountRoots()))
        {
            // Sofortereignisse fuer Volume-Anlegen/-Loeschen.
            w.Mode = "filesystemwatcher";
            // macOS: eine Uhr im MTP-Modus erscheint nicht unter /Volumes -
            // dafuer meldet sich der Helfer.
            if (w.TryWatchMacMtp()) w.Mode += "+mtp";
        }
        else
        {
            // Reached on Windows when hooking fails and no Opened wait applies, and elsewhere when
            // no mount root exists or a watcher could not be created; on macOS the MTP helper is
            // then not started either.
            w.StartPolling();
        }
        // In the waiting case this logs the interim mode; the Opened handler logs the final one.
        Trace.WriteLine($"GarminDeviceWatcher: Quelle {w.Mode}", "Info");
    }

    /// <summary>Beim Programmende.</summary>
    public static void StopRunning()
    {
        running?.Dispose();
        running = null;
        // The export manager is shut down even when no watcher was ever started.
        GarminExportManager.Shutdown();
    }

    /// <summary>Gemeinsamer Weg fuer USB-Ereignis (Windows WndProc, macOS/Linux
    /// FileSystemWatcher). Gibt an, ob ein Abgleich wirklich gestartet wurde.</summary>
    internal bool OnPlatformEvent(bool arrived)
    {
        // Events still delivered by watchers or the helper after Dispose are dropped here.
        if (disposed) return false;
        try
        {
            // When no device query is needed, or a transfer is running, the event is dropped
            // rather than stored.
            if (!needed()) return false;
            changed(arrived);
            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GarminDeviceWatcher: {ex.Message}", "Warning");
            return false;
        }
    }

    internal bool IsDisposed => disposed;
    internal int FolderWatcherCount => fsWatchers.Count;

    // WM_DEVICECHANGE-Filter: true = Geraet angekommen, false = entfernt.
    internal static bool? FromDeviceChange(uint msg, IntPtr wParam)
        => msg != WmDevicechange ? null
            : ((int)wParam.ToInt64()) switch
            {
                DbtDevicearrival => true,
                DbtDeviceremovecomplete => false,
                _ => null,
            };

    // --------------------------------------------------------- Windows haken

    private bool TryHookWindows(TopLevel top)
    {
        // Returns false when there is no native handle yet; StartOnce uses that case to defer
        // hooking until the window opens.
        try
        {
            var handle = top.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
            if (handle == IntPtr.Zero) return false;

            // The hook only observes: it returns zero and leaves handled unset, so every message
            // is still processed normally.
            var hook = new CustomWndProcHookCallback((h, msg, wParam, lParam, ref handled) =>
            {
                // Only arrival and remove-complete map to true or false; other messages and other
                // device-change codes give null and are ignored.
                var arrived = FromDeviceChange(msg, wParam);
                if (arrived != null) OnPlatformEvent(arrived.Value);
                return IntPtr.Zero;
            });
            AddWndProcHookCallback(top, hook);

            // A zero result from registration is not treated as failure; the hook stays installed
            // and the method still returns true.
            var notification = RegisterUsbNotification(handle);

            // Captures the window, the hook and the notification handle so Dispose can undo both;
            // removing the hook from a closed window throws, and that exception is swallowed.
            unhook = () =>
            {
                try { RemoveWndProcHookCallback(top, hook); }
                catch (Exception) { /* Fenster bereits geschlossen */ }
                if (notification != IntPtr.Zero) UnregisterDeviceNotification(notification);
            };
            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GarminDeviceWatcher: WndProc-Haken nicht moeglich ({ex.Message}) - Rueckfall Polling", "Warning");
            return false;
        }
    }

    private const uint WmDevicechange = 0x0219;
    private const int DbtDevicearrival = 0x8000;
    private const int DbtDeviceremovecomplete = 0x8004;
    private const int DbtDevtypDeviceinterface = 5;

    [StructLayout(LayoutKind.Sequential)]
    private struct DevBroadcastDeviceinterface
    {
        internal int Size;
        internal int DeviceType;
        internal int Reserved;
        internal Guid ClassGuid;
        internal short Name;
    }

    private static readonly Guid GuidDevinterfaceUsbDevice =
        new("A5DCBF10-6530-11D2-901F-00C04FB951ED");

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr RegisterDeviceNotification(
        IntPtr recipient, IntPtr notificationFilter, int flags);

    [DllImport("user32.dll")]
    private static extern bool UnregisterDeviceNotification(IntPtr handle);

    // Meldet Ankunft/Entfernung von USB-Geraeten (DEVINTERFACE_USB_DEVICE) an das Fenster.
    private static IntPtr RegisterUsbNotification(IntPtr hwnd)
    {
        // Size is filled in afterwards because it must be the marshalled size of the whole
        // structure, including the Name field.
        var filter = new DevBroadcastDeviceinterface
        {
            DeviceType = DbtDevtypDeviceinterface,
            ClassGuid = GuidDevinterfaceUsbDevice,
        };
        filter.Size = Marshal.SizeOf(filter);

        // The filter lives in unmanaged memory only for the registration call and is freed right
        // after.
        var ptr = Marshal.AllocHGlobal(filter.Size);
        try
        {
            Marshal.StructureToPtr(filter, ptr, false);
            // Flags 0 registers hwnd as a window handle, so notifications arrive as window
            // messages in the hook above.
            return RegisterDeviceNotification(hwnd, ptr, 0);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    // -------------------------------------------- FileSystemWatcher (mac/Linux)

    private readonly List<FileSystemWatcher> fsWatchers = [];

    /// <summary>Wurzeln, unter denen Geraete ueblicherweise eingehaengt werden.</summary>
    internal static IReadOnlyList<string> MountRoots()
    {
        if (OperatingSystem.IsMacOS())
            return Directory.Exists("/Volumes") ? ["/Volumes"] : Array.Empty<string>();
        // For Linux, /media/$USER and /run/media/$USER are returned only if they exist, so the
        // list can be empty.
        if (OperatingSystem.IsLinux())
        {
            var user = Environment.UserName;
            return new[] { Path.Combine("/media", user), Path.Combine("/run/media", user) }
                .Where(Directory.Exists).ToList();
        }
        // Other systems get an empty list, which makes TryWatchFolders return false.
        return Array.Empty<string>();
    }

    /// <summary>
    /// Beobachtet die Wurzeln auf Geraeteankunft/-entfernung. Nur Verzeichnisnamen
    /// (Volumes/Mounts), keine Inhalte: ein neu gemountetes Volume legt einen
    /// Eintrag an, ein ausgehaengtes entfernt einen.
    /// </summary>
    internal bool TryWatchFolders(IEnumerable<string> roots)
    {
        try
        {
            foreach (var root in roots)
            {
                // Only directory names directly under the root are watched, so files inside a
                // mounted volume raise no events.
                var watcher = new FileSystemWatcher(root)
                {
                    NotifyFilter = NotifyFilters.DirectoryName,
                    IncludeSubdirectories = false,
                };
                watcher.Created += (_, _) => OnPlatformEvent(true);
                watcher.Deleted += (_, _) => OnPlatformEvent(false);
                watcher.Renamed += (_, _) => OnPlatformEvent(true); // mount umbenannt
                watcher.EnableRaisingEvents = true;
                fsWatchers.Add(watcher);
            }
            // With no roots there are no watchers, so the method returns false and StartOnce falls
            // back to polling.
            return fsWatchers.Count > 0;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GarminDeviceWatcher: FileSystemWatcher nicht moeglich ({ex.Message}) - Rueckfall Polling", "Warning");
            // Watchers already created for earlier roots are disposed, so a partial setup is not
            // left running next to polling.
            foreach (var watcher in fsWatchers) watcher.Dispose();
            fsWatchers.Clear();
            return false;
        }
    }

    // ------------------------------------------------ garmin-mtp watch (macOS)

    /// <summary>
    /// Startet garmin-mtp watch (nur macOS) und meldet jedes Ereignis.
    /// </summary>
    internal bool TryWatchMacMtp()
    {
        if (!OperatingSystem.IsMacOS()) return false;
        try
        {
            // Each helper event passes through OnPlatformEvent, so the disposed and needed gates
            // apply to it.
            mtpWatch = MacMtpHelper.StartWatch(arrived => OnPlatformEvent(arrived));
            // A null process counts as unavailable, and the mode then stays plain
            // filesystemwatcher.
            return mtpWatch != null;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GarminDeviceWatcher: garmin-mtp watch nicht moeglich ({ex.Message})", "Warning");
            return false;
        }
    }

    // ---------------------------------------------------------------- Polling

    private void StartPolling()
    {
        Mode = "polling";
        // The first Tick fires one Interval after start and only records a baseline, so the
        // earliest change is seen on the second tick.
        timer = new Timer(_ => Tick(), null, Interval, Interval);
    }

    /// <summary>
    /// The previous probe result; null means the next tick only records a new baseline.
    /// </summary>
    private HashSet<string>? last;
    /// <summary>
    /// Holds 0 or 1 and keeps Tick runs from overlapping when a probe takes longer than Interval.
    /// </summary>
    private int busy;
    private bool disposed;

    /// <summary>Ein Prueftakt. True bedeutet: Abgleich wird ausgeloest.</summary>
    internal bool Tick()
    {
        if (disposed) return false;
        // If a previous tick is still running, this one is skipped rather than waiting.
        if (Interlocked.Exchange(ref busy, 1) == 1) return false;
        try
        {
            if (!needed())
            {
                // A device plugged in while it is not needed is therefore not reported later; it
                // becomes part of the next baseline.
                last = null; // beim naechsten Anlauf nicht die alte Basis vergleichen
                return false;
            }
            // Case-insensitive, so identifiers that differ only in letter case count as the same
            // device.
            var now = new HashSet<string>(probe(), StringComparer.OrdinalIgnoreCase);
            var before = last;
            last = now;
            if (before == null) return false; // erster Taktschlag: nur Basis anlegen
            // Example: before {fs:E:\}, now {fs:E:\, mtp:X} gives true; now {} gives false;
            // identical sets give null.
            var arrived = Compare(before, now);
            if (arrived == null) return false; // keine Veraenderung
            changed(arrived.Value);
            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GarminDeviceWatcher: {ex.Message}", "Warning");
            return false;
        }
        finally
        {
            Interlocked.Exchange(ref busy, 0);
        }
    }

    /// <summary>
    /// Vergleicht zwei Sichtungen; null = keine Veraenderung.
    /// </summary>
    internal static bool? Compare(ISet<string> before, ISet<string> now)
    {
        // Arrival takes precedence: before {a}, now {b} returns true, and the disappearance of a
        // is not reported.
        if (now.Any(x => !before.Contains(x))) return true;  // aufgetaucht
        if (before.Any(x => !now.Contains(x))) return false; // verschwunden
        return null;
    }

    /// <summary>
    /// Ermittelt die gerade sichtbaren Kandidaten (Laufwerke und MTP-Geraete).
    /// </summary>
    internal static IReadOnlyCollection<string> Probe()
    {
        var result = new List<string>();
        // Each source has its own catch, so a failing drive scan does not hide MTP devices; the
        // fs: and mtp: prefixes keep the two sources' identifiers apart.
        try { foreach (var r in GarminDeviceDetector.CandidateRoots()) result.Add($"fs:{r}"); }
        catch (Exception) { }
        if (OperatingSystem.IsWindows())
        {
            try
            {
                foreach (var d in MediaDevice.GetDevices())
                    using (d) { result.Add($"mtp:{d.DeviceId ?? d.FriendlyName ?? d.Description}"); }
            }
            catch (Exception) { }
        }
        else if (OperatingSystem.IsMacOS() && MacMtpHelper.IsAvailable)
        {
            try
            {
                foreach (var info in MacMtpHelper.ListDevices())
                    result.Add($"mtp:{info.Id}");
            }
            catch (Exception) { }
        }
        return result;
    }

    public void Dispose()
    {
        // Repeated calls return here; disposed is set before teardown so that callbacks racing
        // with it return early.
        if (disposed) return;
        disposed = true;
        timer?.Dispose();
        timer = null;
        foreach (var watcher in fsWatchers)
        {
            try { watcher.EnableRaisingEvents = false; watcher.Dispose(); }
            catch (Exception) { }
        }
        fsWatchers.Clear();
        unhook?.Invoke();
        unhook = null;
        if (mtpWatch != null)
        {
            try
            {
                // The helper is asked to exit by closing its standard input, and killed if it has
                // not exited within 2000 ms.
                mtpWatch.StandardInput.Close();
                if (!mtpWatch.WaitForExit(2000)) mtpWatch.Kill();
            }
            catch (Exception) { }
            try { mtpWatch.Dispose(); } catch (Exception) { }
            mtpWatch = null;
        }
    }
}
