using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DorsaTia.Contracts;
using DorsaTia.Extensions;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Laufzeit-Zustand des vollen Ladens eines Track- bzw. Route-Objekts,
    /// getrennt vom LastLoadedGpxFile-Header. Das volle Laden erfolgt einmalig
    /// beim ersten Aufruf von <see cref="Ensure"/>.
    /// </summary>
    public sealed class GpxHydrationState
    {
        /// <summary>
        /// Load state of one track or route, apart from its header. The loader runs at most once
        /// per successful load, and a failure stays until ResetFailure is called.
        /// </summary>
        public string Filename { get; }

        public bool IsHydrated => Volatile.Read(ref isHydrated);

        public bool HasFailed => Volatile.Read(ref hasFailed);

        /// <summary>
        /// Fehlermeldung des gescheiterten Ladeversuchs.
        /// </summary>
        public string FailureMessage { get; private set; }

        /// <summary>
        /// Wie oft der (teure) Vollladepfad für dieses Objekt bisher ausgeführt wurde - reine Messgröße.
        /// </summary>
        public int LoadCount => Volatile.Read(ref loadCount);

        /// <summary>
        /// True solange dieses Objekt noch nicht voll geladen wurde und nicht
        /// gerade auf diesem Thread geladen wird.
        /// </summary>
        public bool IsHeaderOnly
        {
            get
            {
                // During its own load the object already counts as loaded on the loading thread,
                // while other threads still see it as header only.
                if (Volatile.Read(ref isHydrated))
                {
                    return false;
                }

                return !IsLoadingOnThisThread(this);
            }
        }

        /// <summary>
        /// Separate for each thread, so the nested-load check sees only loads running on the
        /// current thread.
        /// </summary>
        [ThreadStatic]
        private static List<GpxHydrationState> loadingOnThisThread;

        /// <summary>
        /// True, wenn genau DIESES Objekt auf diesem Thread gerade inmitten seines eigenen Vollladens ist.
        /// Ohne diese Prüfung würde ein Aufruf von Ensure aus dem Loader heraus erneut laden.
        /// </summary>
        private static bool IsLoadingOnThisThread(GpxHydrationState state)
        {
            var stack = loadingOnThisThread;
            return stack != null && stack.Contains(state);
        }

        private readonly Func<bool> loader;
        private readonly object gate = new object();
        private bool isHydrated;
        private bool hasFailed;
        private int loadCount;

        /// <summary>
        /// Zustand für ein bereits voll geladenes Objekt.
        /// </summary>
        public GpxHydrationState()
        {
            this.isHydrated = true;
        }

        /// <summary>
        /// A null filename is allowed; messages then read "Keine Daten".
        /// </summary>
        public GpxHydrationState(string filename, Func<bool> loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException(nameof(loader));
            }

            this.Filename = filename;
            this.loader = loader;
            this.isHydrated = false;
        }

        /// <summary>
        /// Zustand für einen Eintrag, dessen volles Laden bereits gescheitert ist.
        /// </summary>
        public static GpxHydrationState CreateFailed(string filename, string message) => new GpxHydrationState(filename, () => false){ hasFailed = true,
                                                                                                                                         FailureMessage = !String.IsNullOrEmpty(message) ? message : String.IsNullOrEmpty(filename) ? "Keine Daten" : filename};

        /// <summary>
        /// Führt das einmalige Vollladen aus. Der erste Aufrufer führt <see cref="loader"/> aus, weitere Aufrufer warten darauf.
        /// </summary>
        public bool Ensure()
        {
            if (Volatile.Read(ref isHydrated))
            {
                return true;
            }

            // A call from inside the running loader returns true even though loading has not
            // finished, which avoids a recursive load and a deadlock on the gate.
            if (IsLoadingOnThisThread(this))
            {
                // Aufruf aus dem laufenden Loader heraus: nicht erneut laden.
                return true;
            }

            if (Volatile.Read(ref hasFailed))
            {
                return false;
            }

            // Other threads wait here, then read the result of the first load through the checks
            // below instead of loading again.
            lock (gate)
            {
                if (isHydrated)
                {
                    return true;
                }

                if (hasFailed)
                {
                    return false;
                }

                var stack = loadingOnThisThread;
                if (stack == null)
                {
                    stack = new List<GpxHydrationState>(capacity: 2);
                    loadingOnThisThread = stack;
                }

                // Pushed before the loader runs and removed in finally, so an exception cannot
                // leave the marker on the thread.
                stack.Add(this);
                try
                {
                    Interlocked.Increment(ref loadCount);

                    if (loader())
                    {
                        // Written before the lock is released so that the lock-free fast path
                        // above sees the finished load.
                        Volatile.Write(ref isHydrated, true);

                        return true;
                    }

                    // A false result without an exception keeps the filename as the message.
                    hasFailed = true;
                    FailureMessage = String.IsNullOrEmpty(Filename) ? "Keine Daten" : Filename;

                    return false;
                }
                catch (Exception ex)
                {
                    hasFailed = true;
                    FailureMessage = ex.Message;
                    Trace.WriteLine($"GpxHydrationState.Ensure failed: {Filename}: {ex}", "Error");

                    return false;
                }
                finally
                {
                    stack.Remove(this);
                }
            }
        }

        /// <summary>
        /// Setzt einen Ladefehler zurück, ohne ein bereits voll geladenes Objekt
        /// zu beeinträchtigen, damit ein erneuter Ladeversuch möglich ist.
        /// </summary>
        public void ResetFailure()
        {
            lock (gate)
            {
                // A loaded object is never reset back to failed or unloaded.
                if (!isHydrated)
                {
                    hasFailed = false;
                    FailureMessage = null;
                }
            }
        }

        public override string ToString()
        {
            if (IsHydrated)
            {
                return "Hydration: geladen";
            }
            if (HasFailed)
            {
                return $"Hydration: gescheitert ({FailureMessage})";
            }
            return $"Hydration: offen ({Filename})";
        }
    }
}
