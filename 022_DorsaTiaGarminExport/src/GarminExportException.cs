/*
 * Carries a GarminExportError category with the message so callers can branch on the kind of
 * failure; the message-only constructor files it under Unknown.
 */
using System;

namespace DorsaTia.GarminExport
{
    public sealed class GarminExportException : Exception
    {
        public GarminExportException(string message) : this(GarminExportError.Unknown, message) { }
        public GarminExportException(GarminExportError error, string message) : base(message) { Error = error; }
        public GarminExportException(GarminExportError error, string message, Exception inner) : base(message, inner) { Error = error; }

        public GarminExportError Error { get; }
    }
}
