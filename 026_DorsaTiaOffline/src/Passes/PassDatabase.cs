/*
 * Loads the pass data embedded in this assembly into one shared PassDataService on first access
 * and hands that instance out. EnsureLoaded makes a single attempt under a lock. It opens the
 * manifest resource stream, lets the service parse it, and traces the pass and country counts with
 * the elapsed time. A missing resource or any exception is only traced, so callers then see empty
 * Passes and Countries rather than an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DorsaTia.Offline.Passes
{
    /// <summary>
    /// Einstiegspunkt in die mitgelieferten Paesse. Lazy-Laden beim ersten
    /// Zugriff, Fehler werden geschluckt und geloggt.
    ///
    /// passes.gpx liegt als EmbeddedResource im selben Assembly.
    /// </summary>
    public static class PassDatabase
    {
        private const string ResourceName = "DorsaTia.Offline.Passes.passes.gpx";

        /// <summary>
        /// One instance for the whole process; Data always returns this same object, whether it is
        /// loaded or not.
        /// </summary>
        private static readonly PassDataService service = new PassDataService();

        private static readonly object gate = new object();
        private static bool hasTried;

        /// <summary>
        /// Der Bestand. Lazy: wird beim ersten Zugriff geladen.
        /// </summary>
        public static PassDataService Data
        {
            get
            {
                // Every read of Data takes the lock once, even after loading has finished.
                EnsureLoaded();
                return service;
            }
        }

        public static void EnsureLoaded()
        {
            lock (gate)
            {
                // Nicht bei jedem Aufruf erneut versuchen: IsLoaded ist die
                // echte Erfolgsmarke.
                if (hasTried || service.IsLoaded)
                {
                    return;
                }
                // This is set before the attempt, so a failed or missing resource is not retried
                // later in the process.
                hasTried = true;

                try
                {
                    Assembly asm = typeof(PassDatabase).GetTypeInfo().Assembly;
                    using (Stream stream = asm.GetManifestResourceStream(ResourceName))
                    {
                        if (stream == null)
                        {
                            // The trace lists every resource name the assembly holds, so a
                            // mismatch with ResourceName shows up in the log.
                            Trace.WriteLine(
                                "PassDatabase: Ressource „" + ResourceName + "\" nicht gefunden. "
                                + "Vorhanden: " + string.Join(", ", asm.GetManifestResourceNames()),
                                "Error");
                            return;
                        }

                        Stopwatch sw = Stopwatch.StartNew();

                        service.Load(stream);

                        sw.Stop();
                        Trace.WriteLine(
                            string.Format("PassDatabase: {0} Paesse aus ", service.Passes.Count)
                            + string.Format(
                                "{0} Laendern gelesen ({1} ms).",
                                service.Countries.Count, sw.ElapsedMilliseconds),
                            "Info");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format(
                        "PassDatabase.EnsureLoaded failed: {0}", ex), "Error");
                }
            }
        }
    }
}
