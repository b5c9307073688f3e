using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Der Eingriff in einen fertigen Track: eine Position trennt die bestehende Strecke am
/// nächstgelegenen Trackpunkt in zwei Hälften.
/// Die Logik liegt ohne UI-Typ beisammen, ist also testbar wie <see cref="RoutingOverlayWriter"/>.
/// </summary>
public static class TrackSurgery
{
    /// <summary>
    /// Größter Abstand in Metern, bis zu dem eine Position an der Strecke haftet.
    /// </summary>
    public const double MaxSplitDistanceMeters = 500.0;

    /// <summary>Alle Punkte der Strecke, über die Segmente in einer Reihe.</summary>
    public static IReadOnlyList<GpxTrackPoint> FlatPoints(GpxTrack track)
        => track.Segments.SelectMany(s => s.TrackPoints).ToList();

    /// <summary>Der Index des der Position nächsten Trackpunkts — <c>null</c>, wenn keiner in der
    /// Nähe der Strecke liegt, die Strecke fast leer ist oder der nächste Punkt eine Endung wäre
    /// (ein Trennschnitt ganz am Anfang oder Ende liefert keine zwei Hälften).</summary>
    public static int? FindSplitIndex(GpxTrack track, GeoLocation location,
                                      double maxDistanceMeters = MaxSplitDistanceMeters)
    {
        var points = FlatPoints(track);
        // With fewer than three points there is no interior point to split at.
        if (points.Count < 3)
            return null;

        var index = -1;
        var best = double.MaxValue;
        for (var i = 0; i < points.Count; i++)
        {
            var distance = location.DistanceTo(new GeoLocation(points[i].Latitude, points[i].Longitude));
            // Only points strictly closer than the limit count; on equal distance the first point
            // wins.
            if (distance < maxDistanceMeters && distance < best)
            {
                best = distance;
                index = i;
            }
        }

        if (index < 0)
            return null;

        // Ein Schnitt am ersten oder letzten Punkt liefert keine zwei Hälften.
        if (index == 0 || index == points.Count - 1)
            return null;

        return index;
    }

    /// <summary>
    /// Teilt die Strecke am Punkt <paramref name="index"/> in zwei Hälften — der Schnittpunkt gehört
    /// in beide. Name (mit „:A“ bzw. „:B“), Beschreibung und Tags erben beide Hälften; liefert
    /// <c>null</c>, wenn der Index keinen echten Schnitt ergibt.
    /// </summary>
    public static (GpxTrack first, GpxTrack second)? SplitAt(GpxTrack track, int index)
    {
        // Flattening joins segments, so each half gets a single segment and the segment boundaries
        // are lost.
        var points = FlatPoints(track);
        if (index <= 0 || index >= points.Count - 1)
            return null;

        var first = NeueHaelfte(track, "A");
        var second = NeueHaelfte(track, "B");
        // The point at the index goes into both halves, so the halves share their end and start
        // point.
        for (var i = 0; i <= index; i++)
            first.Segments[0].TrackPoints.Add(KopierePunkt(points[i]));
        for (var i = index; i < points.Count; i++)
            second.Segments[0].TrackPoints.Add(KopierePunkt(points[i]));

        return (first, second);
    }

    /// <summary>
    /// Cloned, so editing a half does not change the source track.
    /// </summary>
    private static GpxTrackPoint KopierePunkt(GpxTrackPoint quelle) => quelle.Clone();

    private static GpxTrack NeueHaelfte(GpxTrack vorlage, string endung) => new()
    {
        Name = vorlage.Name + ":" + endung,
        Description = vorlage.Description,
        HashTags = vorlage.HashTags,
        Segments = { new GpxTrackSegment() },
    };
}
