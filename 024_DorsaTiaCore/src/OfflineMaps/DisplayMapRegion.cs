using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Core.OfflineMaps
{
    /// <summary>
    /// One offline-map region as listed in the map catalog.
    /// Names, when present, maps a locale (e.g. "de", "ja") to a
    /// localised region name; callers fall back to <see cref="Name"/>
    /// when it is null or lacks the locale.  BuiltAtUtc, when present,
    /// is the date the region's data was built; null means the date is
    /// unknown.  ApproxSizeBytes is an approximate size, suitable for
    /// progress and totals but not for exact capacity math.
    /// </summary>
    public sealed record DisplayMapRegion(
        string Id,
        string Name,
        string Url,
        long ApproxSizeBytes,
        IReadOnlyDictionary<string, string> Names = null,
        DateTime? BuiltAtUtc = null);
}
