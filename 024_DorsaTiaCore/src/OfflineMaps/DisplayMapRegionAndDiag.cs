/*
 * Carries a read-only description of a map region offered for display, plus a static diagnostic
 * hook that forwards messages to an optional logger.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.Core.OfflineMaps
{
    /// <summary>
    /// Eine fuer die Anzeige angebotene Kartenregion.
    /// </summary>
    public sealed class DisplayMapRegion
    {
        public DisplayMapRegion(
            string id,
            string name,
            string url,
            long approxSizeBytes,
            IReadOnlyDictionary<string, string> names = null,
            DateTime? builtAtUtc = null)
        {
            Id = id;
            Name = name;
            Url = url;
            ApproxSizeBytes = approxSizeBytes;
            // Names and BuiltAtUtc stay null when the caller omits them.
            Names = names;
            BuiltAtUtc = builtAtUtc;
        }

        public string Id { get; }
        public string Name { get; }
        public string Url { get; }
        public long ApproxSizeBytes { get; }
        public IReadOnlyDictionary<string, string> Names { get; }
        public DateTime? BuiltAtUtc { get; }
    }

    public static class DisplayMapDiag
    {
        public static Action<string> Logger;

        public static void Log(string msg)
        {
            // Does nothing while Logger is null, and swallows any exception the logger throws, so
            // a faulty logger cannot disrupt the caller.
            try { Logger?.Invoke(msg); } catch { }
        }
    }
}
