using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Ein Stueck einer in Stuecke geteilten Anfrage.
///
/// **Index und Zaehler** sagen, wo das Stueck in der Folge steht. Ein einzelnes Stueck hat 0 von 1.
///
/// **Erster Index** ist die Position des ersten Wegpunkts dieses Stuecks in der Gesamt-Liste.
/// </summary>
/// <param name="Index">Wo das Stueck in der Folge steht.</param>
/// <param name="Count">Wie viele Stuecke es insgesamt gibt.</param>
/// <param name="FirstWaypointIndex">Die Position des ersten Wegpunkts in der Gesamt-Liste.</param>
/// <param name="Waypoints">Die Wegpunkte dieses Stuecks.</param>
public sealed record WaypointChunk(int Index,
                                   int Count,
                                   int FirstWaypointIndex,
                                   IReadOnlyList<GeoLocation> Waypoints) {

    /// <summary>Die Position des letzten Wegpunkts in der Gesamt-Liste.</summary>
    public int LastWaypointIndex => FirstWaypointIndex + Waypoints.Count - 1;

    /// <summary>
    /// Beschreibung des Stuecks fuer Fehlermeldungen.
    /// </summary>
    public string Describe()
        => $"Stueck {Index + 1} von {Count} (Wegpunkte {FirstWaypointIndex + 1}–{LastWaypointIndex + 1})";
}
