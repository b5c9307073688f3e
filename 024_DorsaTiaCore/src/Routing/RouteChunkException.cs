namespace DorsaTia.Core.Routing;

/// <summary>
/// Fehler beim Berechnen eines Stuecks einer geteilten Anfrage.
/// </summary>
public sealed class RouteChunkException : Exception {
    public RouteChunkException(string providerName, WaypointChunk chunk, Exception inner)
        : base(BuildMessage(providerName, chunk, inner), inner) {
        ProviderName             = providerName;
        ChunkIndex               = chunk.Index;
        ChunkCount               = chunk.Count;
        FirstWaypointIndex       = chunk.FirstWaypointIndex;
        LastWaypointIndex        = chunk.LastWaypointIndex;
    }

    /// <summary>Der Name des Anbieters, der den Fehler gemeldet hat.</summary>
    public string ProviderName { get; }
    /// <summary>Der Index des Stuecks.</summary>
    public int ChunkIndex { get; }
    /// <summary>Die Anzahl der Stuecke.</summary>
    public int ChunkCount { get; }
    /// <summary>Die Position des ersten Wegpunkts des Stuecks.</summary>
    public int FirstWaypointIndex { get; }
    /// <summary>Die Position des letzten Wegpunkts des Stuecks.</summary>
    public int LastWaypointIndex { get; }

    private static string BuildMessage(string providerName, WaypointChunk chunk, Exception inner) {
        // A single chunk means the route was not split, so the message speaks of the route rather
        // than a piece.
        string teil = chunk.Count > 1 ? chunk.Describe() + " liess sich nicht berechnen" : $"Die Route (Wegpunkte {chunk.FirstWaypointIndex + 1}–{chunk.LastWaypointIndex + 1}) liess sich nicht berechnen";
        return $"{providerName}: {teil}. Ursache: {inner.Message}";
    }
}
