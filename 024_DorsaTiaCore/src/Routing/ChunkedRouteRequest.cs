/*
 * Requests a route over many waypoints in pieces. RouteRequestChunker.Split cuts the list, each
 * piece goes to the caller's request delegate one after another, and
 * RouteChunkMerger.MergeAlternatives joins the answers. The first merged result is returned with
 * WaypointIndices filled in by MapWaypoints, which locates each input waypoint on the merged line
 * piece by piece.
 */
using System.Threading;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

public static class ChunkedRouteRequest
{
    private const double MaxWaypointOffsetMeters = 500;

    public static async Task<RouteResult> ExecuteAsync(
        string providerName,
        IReadOnlyList<GeoLocation> waypoints,
        int maxPointsPerRequest,
        Func<IReadOnlyList<GeoLocation>, CancellationToken, Task<IReadOnlyList<RouteResult>>> requestChunkAsync,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(waypoints);
        ArgumentNullException.ThrowIfNull(requestChunkAsync);

        IReadOnlyList<WaypointChunk> stuecke = RouteRequestChunker.Split(waypoints, maxPointsPerRequest);
        var antworten = new List<IReadOnlyList<RouteResult>>(stuecke.Count);

        foreach (WaypointChunk stueck in stuecke)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IReadOnlyList<RouteResult> alternativen;
            // Cancellation passes through unchanged; any other failure, like an empty answer
            // below, is wrapped in RouteChunkException naming the provider and the piece.
            try
            {
                alternativen = await requestChunkAsync(stueck.Waypoints, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RouteChunkException(providerName, stueck, ex);
            }

            if (alternativen == null || alternativen.Count == 0)
            {
                throw new RouteChunkException(providerName, stueck, new InvalidOperationException("Der Dienst lieferte fuer dieses Stueck keine Route."));
            }

            antworten.Add(alternativen);
        }

        // Index 0 is the first merged alternative; its points and seam indices feed the waypoint
        // mapping.
        RouteResult bester = RouteChunkMerger.MergeAlternatives(antworten)[0];
        return bester with { WaypointIndices = MapWaypoints(waypoints, stuecke, bester) };
    }

    private static IReadOnlyList<int> MapWaypoints(
        IReadOnlyList<GeoLocation> waypoints,
        IReadOnlyList<WaypointChunk> stuecke,
        RouteResult route)
    {
        if (route.Points.Count < 2)
        {
            return Array.Empty<int>();
        }

        var indizes = new int[waypoints.Count];
        IReadOnlyList<int> nahtStellen = route.ChunkSeamIndices;

        for (int i = 0; i < stuecke.Count; i++)
        {
            WaypointChunk stueck = stuecke[i];
            // Piece i spans route points from seam i to seam i+1, or to the last point: with seams
            // [0, 120] and 300 points, piece 0 covers 0..120 and piece 1 covers 120..299.
            int vonNr = i < nahtStellen.Count ? nahtStellen[i] : 0;
            int bisNr = i + 1 < nahtStellen.Count ? nahtStellen[i + 1] : route.Points.Count - 1;
            if (bisNr <= vonNr)
            {
                return Array.Empty<int>();
            }

            var stueckRoute = new List<GeoLocation>(bisNr - vonNr + 1);
            for (int v = vonNr; v <= bisNr; v++)
            {
                stueckRoute.Add(route.Points[v]);
            }

            RoutePointMatcher.MatchResult ergebnis = RoutePointMatcher.Match(stueck.Waypoints, stueckRoute, MaxWaypointOffsetMeters);
            // Mapping is all or nothing: one unmatched waypoint in any piece yields an empty array
            // for the whole route.
            if (!ergebnis.IsComplete || ergebnis.Matches.Count != stueck.Waypoints.Count)
            {
                return Array.Empty<int>();
            }

            for (int j = 0; j < stueck.Waypoints.Count; j++)
            {
                // Matched vertex indices are relative to the piece's slice, so the slice start is
                // added to get an index into the full route.
                indizes[stueck.FirstWaypointIndex + j] = vonNr + ergebnis.Matches[j].VertexIndex;
            }
        }

        return indizes;
    }
}
