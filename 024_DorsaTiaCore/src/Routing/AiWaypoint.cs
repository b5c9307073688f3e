namespace DorsaTia.Core.Routing;

/// <summary>
/// Ein Wegpunkt aus der Antwort einer KI. Die Id ist die laufende Nummer in der Reihenfolge,
/// in der der Wegpunkt in der Tabelle der Antwort steht.
/// </summary>
public record AiWaypoint(int Id, string Name, double Lat, double Lon, string? Address);
