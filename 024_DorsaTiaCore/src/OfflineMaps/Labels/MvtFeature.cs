using System;
using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.OfflineMaps.Labels;

#if MVT_GEOMETRIETYP_WIEDERHOLUNG // Wiederholung von MvtGeometryType aus LabelPlacement.cs (dort gebaut, mit Unknown = 0 wie im MVT-Format); bleibt aus dem Build.
/// <summary>
/// Order defines the numeric values 0, 1 and 2.
/// </summary>
public enum MvtGeometryType { Point, LineString, Polygon }
#endif

/// <summary>
/// Decoded feature of one layer; each entry of Parts is one part of its geometry.
/// </summary>
public sealed class MvtFeature
{
    public MvtFeature(string layer, MvtGeometryType type, List<double[]> parts, IReadOnlyDictionary<string, object> properties)
    {
        Layer      = layer;
        Type       = type;
        Parts      = parts;
        Properties = properties;
    }

    public string Layer { get; }
    public MvtGeometryType Type { get; }
    public List<double[]> Parts { get; }
    public IReadOnlyDictionary<string, object> Properties { get; }
}
