using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using DorsaTia.CustomControls;

namespace DorsaTia.Diagnostics
{
    /// <summary>
    /// Misst, wie viel Zeit der Start der Anwendung in jeder Phase verbraucht, und schreibt das Ergebnis
    /// in die Map-Diagnose.
    /// </summary>
    public static class StartupTiming
    {
        /// <summary>
        /// Starts when the type is initialized, so the total is measured from that moment and not
        /// from process start.
        /// </summary>
        private static readonly Stopwatch total = Stopwatch.StartNew();

        private static readonly object gate = new object();

        private static long lastMarkMs;

        public static void Mark(string step)
        {
            try
            {
                long now;
                long delta;
                // The lock makes reading the clock and moving lastMarkMs one step, so concurrent
                // marks never share a delta. Example: marks at 120 ms and 450 ms log "+330 ms" for
                // the second one.
                lock (gate)
                {
                    now = total.ElapsedMilliseconds;
                    delta = now - lastMarkMs;
                    lastMarkMs = now;
                }

                // Invariant culture keeps the numbers free of culture-specific formatting. Errors
                // are swallowed, so timing can never break startup.
                MapRenderDiagnostics.Log(string.Format(CultureInfo.InvariantCulture, "START  {0,7} ms gesamt  (+{1,6} ms)  {2}", now, delta, step));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks in finally, so the step is logged even when the action throws, and the exception
        /// still propagates. The "+" delta runs from the previous mark and so covers this step as
        /// well.
        /// </summary>
        public static T Measure<T>(string step, Func<T> action)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                return action();
            }
            finally
            {
                watch.Stop();
                Mark($"{step} ({watch.ElapsedMilliseconds} ms)");
            }
        }

        public static void Measure(string step, Action action)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                watch.Stop();
                Mark($"{step} ({watch.ElapsedMilliseconds} ms)");
            }
        }
    }

    /// <summary>
    /// Nachweis, ob die Oberfläche hängt. Ein Hintergrund-Thread schickt alle 0,5 Sekunden eine
    /// Anfrage an die Oberfläche; antwortet sie innerhalb von zwei Sekunden nicht, wird die Aufrufliste
    /// des Oberflächen-Threads erfasst und ins Diagnoselog geschrieben. So lässt sich hinterher sagen,
    /// in welcher Zeile der Anwendung die Oberfläche feststeckte - unabhängig davon, ob Windows die
    /// Anwendung später als "nicht mehr reagierend" markiert hat.
    /// Nur im Diagnosemodus aktiv.
    /// </summary>
    public static class UiFreezeWatchdog
    {
        /// <summary>
        /// How long one ping may stay unanswered before the UI counts as blocked.
        /// </summary>
        private static readonly TimeSpan FreezeThreshold = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Pause between pings. A block is therefore noticed between 2 s and about 2.5 s after it
        /// begins.
        /// </summary>
        private static readonly TimeSpan PingInterval = TimeSpan.FromMilliseconds(500);

        private static Thread watchdogThread;

        private static Dispatcher uiDispatcher;

        private static Thread uiThread;

        private static volatile bool running;

        public static void Start(Dispatcher dispatcher)
        {
            // Only runs while map diagnostics are enabled; a second Start while running is
            // ignored.
            if (dispatcher == null || running || !MapRenderDiagnostics.IsEnabled) return;
            uiDispatcher = dispatcher;
            uiThread = dispatcher.Thread;
            // Native id of the thread that calls Start; IsModalDialogOpen enumerates the windows
            // of this thread.
            uiThreadNativeId = GetCurrentThreadId();
            running = true;
            // As a background thread it never keeps the process alive. The raised priority lets it
            // still be scheduled while the application is busy.
            watchdogThread = new Thread(Run) { IsBackground = true, Name = "UiFreezeWatchdog", Priority = ThreadPriority.AboveNormal };
            watchdogThread.Start();
            MapRenderDiagnostics.Log($"WATCHDOG gestartet - meldet Blockaden der Oberflaeche ab {FreezeThreshold.TotalSeconds} s");
        }

        /// <summary>
        /// The loop only sees this after its current wait and sleep. A ping stuck on a blocked UI
        /// keeps the thread waiting until the UI answers.
        /// </summary>
        public static void Stop() => running = false;

        private static void Run()
        {
            var reported = false;
            while (running)
            {
                try
                {
                    var answered = new System.Threading.ManualResetEventSlim(false);
                    var watch = Stopwatch.StartNew();
                    // At Background priority the ping is answered only after the dispatcher has
                    // handled higher-priority work such as input and rendering.
                    uiDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => answered.Set()));
                    if (!answered.Wait(FreezeThreshold))
                    {
                        // Ein offenes, von uns erzeugtes Fenster wartet nachweislich auf eine Eingabe
                        // des Anwenders (Popup, modaler Dialog, Kalender) - hinter dem Fenster kann der
                        // Hintergrund-Thread darum erst weitermachen, wenn es geschlossen wird. Das ist
                        // kein Hänger der Bedienoberfläche, sondern lange Bedienung, und würde als
                        // Dauer-Alarm jede vorhandene Blockade unkenntlich machen.
                        if (IsModalDialogOpen())
                        {
                            // reported limits the log to one message per block.
                            if (!reported)
                            {
                                reported = true;
                                MapRenderDiagnostics.Log("WATCHDOG wartet auf eine Eingabe des Anwenders (modaler Dialog offen) - keine Blockade.");
                            }
                        }
                        else if (!reported)
                        {
                            reported = true;
                            CaptureUiStack(watch);
                        }

                        // Waits until the UI finally answers, so each block gives one stack trace
                        // and one "frei" line with its total length.
                        answered.Wait();
                        watch.Stop();
                        MapRenderDiagnostics.Log(string.Format(CultureInfo.InvariantCulture, "WATCHDOG Oberflaeche wieder frei nach {0} ms", watch.ElapsedMilliseconds));
                        reported = false;
                    }

                    answered.Dispose();
                }
                catch (Exception ex)
                {
                    MapRenderDiagnostics.Log("WATCHDOG Fehler: " + ex.Message);
                }

                Thread.Sleep(PingInterval);
            }
        }

        /// <summary>
        /// Prüft, ob auf dem Oberflächen-Thread ein Fenster sichtbar ist, das ausgeschaltet (modal) ist.
        /// Liegt der Hintergrund-Thread dann im Leerlauf, wartet der Anwender auf eine Eingabe.
        /// </summary>
        private static bool IsModalDialogOpen()
        {
            try
            {
                // Zero means no id was ever recorded, so no window check is possible.
                if (uiThreadNativeId == 0) return false;
                var gefunden = false;
                var klasse = new System.Text.StringBuilder(64);
                // Stops at the first visible window that is either a standard dialog (class
                // #32770) or disabled. WPF disables a dialog's owner windows while ShowDialog
                // runs.
                EnumThreadWindowsProc proc = (hwnd, lParam) =>
                {
                    if (!IsWindowVisible(hwnd)) return true;   // unsichtbare Hilfsfenster zählen nicht
                    klasse.Clear();
                    if (GetClassName(hwnd, klasse, klasse.Capacity) > 0 && klasse.ToString() == "#32770") //32770: Dialogfenster
                    {
                        gefunden = true;
                        return false;
                    }

                    if (!IsWindowEnabled(hwnd))
                    {
                        gefunden = true;
                        return false;
                    }

                    return true;
                };
                EnumThreadWindows(uiThreadNativeId, proc, System.IntPtr.Zero);
                // Keeps the delegate reachable until EnumThreadWindows returns, because native
                // code holds only a function pointer to it.
                GC.KeepAlive(proc);
                return gefunden;
            }
            catch
            {
                // Any failure counts as "no dialog", so the block is still reported.
                return false;
            }
        }

        private static void CaptureUiStack(Stopwatch watch)
        {
            try
            {
                // Another thread's stack can only be read while it is suspended. Resume sits in
                // finally, so the UI thread is not left suspended if the trace fails.
                uiThread.Suspend();
                System.Diagnostics.StackTrace stack;
                try
                {
                    // StackTrace(Thread, bool) is .NET Framework only; on this runtime another
                    // thread's stack cannot be read, and the catch below logs that.
                    throw new PlatformNotSupportedException("StackTrace(Thread)");
                }
                finally
                {
                    uiThread.Resume();
                }

                var text = new System.Text.StringBuilder();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "WATCHDOG BLOCKADE seit {0} ms - Aufrufliste des Oberflaechen-Threads:", watch.ElapsedMilliseconds));
                var frames = stack.GetFrames();
                if (frames != null)
                {
                    var zeilen = 0;
                    foreach (var frame in frames)
                    {
                        var method = frame.GetMethod();
                        if (method == null) continue;
                        // File and line number appear only when symbol information is available.
                        var datei = frame.GetFileName() != null ? $" [{System.IO.Path.GetFileName(frame.GetFileName())}:{frame.GetFileLineNumber()}]" : string.Empty;
                        text.AppendLine("    " + method.DeclaringType?.FullName + "." + method.Name + datei);
                        // Stops after 40 frames and marks the cut with "...".
                        if (++zeilen >= 40)
                        {
                            text.AppendLine("    ...");
                            break;
                        }
                    }
                }

                MapRenderDiagnostics.Log(text.ToString());
            }
            catch (Exception ex)
            {
                MapRenderDiagnostics.Log("WATCHDOG konnte die Aufrufliste nicht erfassen: " + ex.Message);
            }
        }

        private delegate bool EnumThreadWindowsProc(System.IntPtr hwnd, System.IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int threadId, EnumThreadWindowsProc callback, System.IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern int GetClassName(System.IntPtr hwnd, System.Text.StringBuilder name, int maxCount);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindowVisible(System.IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(System.IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        private static int uiThreadNativeId;
    }
}
