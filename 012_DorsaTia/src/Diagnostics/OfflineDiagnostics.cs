/*
 * Routes log messages from the offline map display and the Valhalla component into the trace log,
 * the map render diagnostics, or both, depending on which of them is switched on.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DorsaTia.CustomControls;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Valhalla;

namespace DorsaTia.Diagnostics
{
    internal static class OfflineDiagnostics
    {
        private static int isAttached;

        public static void Attach()
        {
            // Interlocked.Exchange lets only the first caller install the loggers. Every later
            // call returns at once, even if that first attempt failed.
            if (Interlocked.Exchange(ref isAttached, 1) != 0) return;
            try
            {
                DisplayMapDiag.Logger = message => Write(message);
                ValhallaDiag.Logger = message => Write($"Valhalla: {message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineDiagnostics.Attach failed: {0}", ex), "Error");
            }
        }

        private static void Write(string message)
        {
            try
            {
                var customTracing = Settings.Default.IsTracingEnabled;
                var mapDiagnostics = MapRenderDiagnostics.IsEnabled;
                // Any exception below is swallowed, so logging never breaks its caller.
                if (!customTracing && !mapDiagnostics) return;
                if (customTracing) Trace.WriteLine(message, "Info");
                if (mapDiagnostics) MapRenderDiagnostics.Log(message);
            }
            catch
            {
            }
        }
    }
}
