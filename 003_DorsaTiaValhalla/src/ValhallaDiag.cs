using System;

namespace DorsaTia.Valhalla
{
    /// <summary>
    /// Diagnostics sink of the Valhalla layer (routing, tile packs). The host sets
    /// <see cref="Logger"/>; without one every message is dropped.
    /// </summary>
    public static class ValhallaDiag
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
