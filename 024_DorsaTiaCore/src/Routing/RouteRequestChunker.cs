using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Teilt eine Route in Stuecke fuer Anbieter auf, die nur eine begrenzte Menge von
/// Wegpunkten auf einmal annehmen. Aufeinanderfolgende Stuecke teilen sich ihren Grenzpunkt.
/// </summary>
public static class RouteRequestChunker {
    /// <param name="waypoints">Die Wegpunkte der Route.</param>
    /// <param name="maxPointsPerRequest">Die hoechste Zahl von Wegpunkten pro Anfrage.</param>
    public static IReadOnlyList<WaypointChunk> Split(IReadOnlyList<GeoLocation> waypoints, int maxPointsPerRequest) {
        ArgumentNullException.ThrowIfNull(waypoints);

        if (waypoints.Count < 2)
            throw new ArgumentException("Eine Route braucht mindestens zwei Wegpunkte.", nameof(waypoints));

        if (maxPointsPerRequest < 2)
            throw new ArgumentOutOfRangeException(nameof(maxPointsPerRequest), maxPointsPerRequest,
                "Ein Anfrage-Stueck muss mindestens Start und Ziel aufnehmen koennen.");

        if (waypoints.Count <= maxPointsPerRequest) {
            return [new WaypointChunk(Index: 0, Count: 1, FirstWaypointIndex: 0, waypoints)];
        }

        // Die Anzahl der benoetigten Chunks.
        int maxLaenge = maxPointsPerRequest - 1;
        // Ceiling of (n-1)/(max-1): each chunk covers max-1 steps because neighbours share a
        // boundary point. E.g. 10 points, max 4: 9 steps / 3 = 3 chunks, [0-3], [3-6], [6-9].
        int anzahlChunks = (waypoints.Count - 1 + maxLaenge - 1) / maxLaenge;

        var chunks = new List<WaypointChunk>(anzahlChunks);

        int startIndex = 0;
        int chunkIndex = 0;

        while (startIndex < waypoints.Count - 1) {
            // Ende des aktuellen Chunks (Grenze zum naechsten Chunk).
            int endIndex = Math.Min(startIndex + maxLaenge, waypoints.Count - 1);

            var chunkWaypoints = new List<GeoLocation>(endIndex - startIndex + 1);
            for (int i = startIndex; i <= endIndex; i++)
                chunkWaypoints.Add(waypoints[i]);

            chunks.Add(new WaypointChunk(chunkIndex, anzahlChunks, startIndex, chunkWaypoints));

            chunkIndex++;
            // The end point becomes the next start, giving the shared boundary waypoint; the loop
            // stops once the last waypoint is reached.
            startIndex = endIndex;
        }

        return chunks;
    }
}
