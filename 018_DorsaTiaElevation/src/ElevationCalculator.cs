namespace DorsaTia.Elevation;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

/// <summary>
/// Bulk elevation sampling + linear interpolation. Two flavours:
/// - <see cref="FillElevationAsync"/>: without local elevation data, cap to MaxSamples sample points and linearly interpolate across the gaps.
/// - <see cref="FillElevationExactAsync"/>: fetch every point and store raw values without smoothing.
/// </summary>
public class ElevationCalculator
{
    public const int MaxSamples = 100;
    private readonly ElevationService _service;

    public ElevationCalculator(ElevationService service)
    {
        _service = service;
    }

    public async Task<int> FillElevationAsync(IReadOnlyList<GpxPoint> points, CancellationToken ct = default)
    {
        if (points.Count == 0) return 0;

        // Mit lokalem TIFF alle Punkte abfragen (lokaler Lookup ist schnell);
        // sonst nur Stichproben über die Web-API abfragen und dazwischen interpolieren.
        var sampleIndices = ElevationDataConfiguration.IsElevationDataValid
            ? Enumerable.Range(0, points.Count).ToList()
            : BuildSampleIndices(points.Count, MaxSamples);
        var query = sampleIndices
            .Select(i => new GeoLocation(points[i].Latitude, points[i].Longitude, null))
            .ToList();

        var elevations = await _service.GetElevationsAsync(query, ct);

        var known = new List<(int Index, double Elev)>();
        // Both bounds are checked because the service may return fewer values than requested;
        // unmatched samples simply stay unknown.
        for (var i = 0; i < sampleIndices.Count && i < elevations.Count; i++)
            if (elevations[i].HasValue) known.Add((sampleIndices[i], elevations[i]!.Value));
        // Nothing is written when every lookup failed, so existing point elevations stay untouched
        // and the caller sees 0.
        if (known.Count == 0) return 0;

        // Every point is overwritten here, including ones between failed samples, so the return
        // value counts all points rather than only fetched ones.
        ApplyInterpolated(points, known);
        return points.Count;
    }

    public async Task<int> FillElevationExactAsync(IReadOnlyList<GpxPoint> points, CancellationToken ct = default)
    {
        if (points.Count == 0) return 0;

        var query = points
            .Select(p => new GeoLocation(p.Latitude, p.Longitude, null))
            .ToList();

        var elevations = await _service.GetElevationsAsync(query, ct);

        var filled = 0;
        for (var i = 0; i < points.Count && i < elevations.Count; i++)
        {
            if (elevations[i].HasValue)
            {
                points[i].Elevation = elevations[i]!.Value;
                filled++;
            }
        }
        return filled;
    }

    /// <summary>
    /// Returns ascending, distinct indices starting at 0; maxSamples must be at least 2 when count
    /// exceeds it.
    /// </summary>
    public static List<int> BuildSampleIndices(int count, int maxSamples)
    {
        if (count <= maxSamples)
            return Enumerable.Range(0, count).ToList();

        // Dividing by maxSamples - 1 leaves room for the appended last index. Example: count 250,
        // maxSamples 100 gives step 3, indices 0..249 (84 values), and 249 is already the last, so
        // the total stays within maxSamples.
        var step = (int)Math.Ceiling(count / (double)(maxSamples - 1));
        var indices = new List<int>();
        for (var i = 0; i < count; i += step)
            indices.Add(i);

        // The final point is forced in so interpolation reaches the track end instead of
        // flat-filling from an earlier sample.
        if (indices[^1] != count - 1)
            indices.Add(count - 1);

        return indices;
    }

    /// <summary>
    /// Expects known to be non-empty and sorted by Index; points before the first and after the
    /// last known index get that sample's value.
    /// </summary>
    public static void ApplyInterpolated(
        IReadOnlyList<GpxPoint> points,
        List<(int Index, double Elev)> known)
    {
        // Vor dem ersten Sample: konstant füllen
        for (var i = 0; i < known[0].Index; i++)
            points[i].Elevation = known[0].Elev;

        // Zwischen Samples: linear interpolieren
        for (var k = 0; k < known.Count - 1; k++)
        {
            var (idxA, elevA) = known[k];
            var (idxB, elevB) = known[k + 1];

            points[idxA].Elevation = elevA;

            var span = idxB - idxA;
            // Skips duplicate indices so the division below never uses a zero span.
            if (span <= 0) continue;

            for (var j = idxA + 1; j < idxB; j++)
            {
                // Example: idxA 0 at 100 m, idxB 4 at 200 m gives point 1 at 125 m and point 3 at
                // 175 m.
                var t = (j - idxA) / (double)span;
                points[j].Elevation = elevA + ((elevB - elevA) * t);
            }
        }

        // Nach dem letzten Sample: konstant füllen
        var (lastIdx, lastElev) = known[^1];
        // Starting at lastIdx also writes the last sample itself, which the pair loop never
        // assigns.
        for (var i = lastIdx; i < points.Count; i++)
            points[i].Elevation = lastElev;
    }
}
