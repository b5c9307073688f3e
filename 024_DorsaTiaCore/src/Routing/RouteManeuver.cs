using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Ein einzelnes Manöver einer Route mit Ort, Anweisungstext, Länge und Dauer des Abschnitts.
/// </summary>
public record RouteManeuver
{
    /// <summary>Wo das Manöver ausgeführt wird (Abbiegepunkt).</summary>
    public required GeoLocation Location { get; init; }

    /// <summary>Anweisung als Text („Turn left onto Musterstraße").</summary>
    public required string Instruction { get; init; }

    /// <summary>Länge des Abschnitts ab dem Manöver bis zum nächsten, in Metern.</summary>
    public double DistanceMeters { get; init; }

    /// <summary>Voraussichtliche Dauer des Abschnitts.</summary>
    public TimeSpan Duration { get; init; }
}
