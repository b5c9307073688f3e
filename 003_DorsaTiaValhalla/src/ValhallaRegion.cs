namespace DorsaTia.Valhalla;

using System;
using System.Collections.Generic;

/// <summary>
/// One downloadable tile bundle for a single map region.
/// <paramref name="Id"/> is the region key; <paramref name="Name"/> is the display label.
/// <paramref name="Url"/> is the full URL of the bundle; <paramref name="ApproxSizeBytes"/> is a rough size.
/// <paramref name="CrossBorder"/> marks a region spanning a border; <paramref name="Bounds"/> is its outline
/// from the catalog, when given.
/// </summary>
public sealed record ValhallaRegion(string Id, string Name, string Url, long ApproxSizeBytes,
    IReadOnlyDictionary<string, string>? Names = null, DateTime? BuiltAtUtc = null,
    bool CrossBorder = false, ValhallaRegionBounds? Bounds = null);

/// <summary>WGS84 outline of a region (west/east lon, south/north lat).</summary>
public readonly record struct ValhallaRegionBounds(double MinLon, double MinLat, double MaxLon, double MaxLat);
