using System;
using System.Net.Http;
using System.Text.Json;
using DorsaTia.Core;

namespace DorsaTia.Core.OfflineMaps
{
    /// <summary>
    /// Thin diagnostic-logging shim.  When <see cref="Logger"/> is null,
    /// logging is a no-op; exceptions thrown by the logger are swallowed.
    /// </summary>
    public static class DisplayMapDiag
    {
        /// <summary>
        /// Null disables logging.
        /// </summary>
        public static Action<string> Logger;

        public static void Log(string msg)
        {
            // Logger is read once via ?.Invoke, so a concurrent reset to null cannot throw; logger
            // exceptions never reach callers.
            try { Logger?.Invoke(msg); } catch { }
        }
    }
}
