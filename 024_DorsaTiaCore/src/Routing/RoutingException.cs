namespace DorsaTia.Core.Routing;

/// <summary>
/// Fehler beim Berechnen einer Route, mit seiner Ursache.
/// </summary>
public class RoutingErrorException : Exception {
    /// <summary>
    /// The cause travels separately from the message so callers can branch on it without parsing
    /// text.
    /// </summary>
    public RoutingErrorException(RoutingFehler ursache, string message)
        : base(message) {
        Ursache = ursache;
    }

    /// <summary>Die Ursache des Fehlers.</summary>
    public RoutingFehler Ursache { get; }
}

/// <summary>
/// Ursachen eines Routing-Fehlers.
/// </summary>
public enum RoutingFehler {
    Keine = 0,

    Abstand,

    Verbindung,

    Antwort,

    Unbekannt,

    /// <summary>Die Route ist zu lang fuer den Dienst (aus RoutingFehler.cs uebernommen).</summary>
    RouteZuLang
}
