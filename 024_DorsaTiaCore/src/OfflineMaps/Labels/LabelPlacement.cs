namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>Die Geometrie, an der ein Schild mit seinem Namen hängt.</summary>
public enum LabelPlacement
{
    Point,
    Line
}

/// <summary>Geometrietyp eines Kartenteils.</summary>
public enum MvtGeometryType
{
    Unknown,
    Point,
    LineString,
    Polygon
}
