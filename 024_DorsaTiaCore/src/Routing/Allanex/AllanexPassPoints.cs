using DorsaTia.Core.Models;
using DorsaTia.Core.Passes;

namespace DorsaTia.Core.Routing.Allanex;

// Carries the mountain pass database into the planner as through-points. Only passes of type
// `Pass` with an asphalt surface that are not off-road are kept, and `MaxThroughPoints` on the
// options caps how many of those get used. Pure and separate from PassGpxParser so the selection
// rule is testable without a gpx fixture behind it.
/// <summary>Turns mountain passes into Allanex through-points.</summary>
public static class AllanexPassPoints
{
    /// <summary>
    /// Whether a pass is a candidate for the planner: its type must be `Pass`, its surface
    /// asphalt, and its traffic anything but off-road.
    /// </summary>
    public static bool IsLotteryPass(Pass pass) =>
        pass is not null &&
        string.Equals(pass.Type, "Pass", StringComparison.OrdinalIgnoreCase) &&
        string.Equals(pass.Surface, "asphalt", StringComparison.OrdinalIgnoreCase) &&
        !string.Equals(pass.Traffic, "off_road", StringComparison.OrdinalIgnoreCase);

    /// <summary>Candidate passes reduced to the planner's input shape, in input order.</summary>
    public static IReadOnlyList<GeoLocation> Select(IEnumerable<Pass> passes) =>
        passes is null ? [] : passes.Where(IsLotteryPass)
            .Select(p => new GeoLocation(p.Latitude, p.Longitude)).ToList();

    /// <summary>
    /// Parses the gpx on first call only and hands the same set to every later call.
    /// </summary>
    public static Func<IReadOnlyList<GeoLocation>> OnceFrom(Func<Stream> openGpx)
    {
        // Lazy defaults to thread-safe execution, so concurrent first callers share one parse; if
        // the factory throws, that exception is cached and rethrown on every later call.
        var once = new Lazy<IReadOnlyList<GeoLocation>>(() =>
        {
            // The stream is opened inside the factory so the gpx is only touched when first
            // needed, and disposed as soon as parsing ends.
            using var stream = openGpx();
            // Select already filters and copies into a list, so the cached set never re-enumerates
            // the parser's output.
            return Select(PassGpxParser.Parse(stream));
        });
        // Every call returns the same list instance, so callers must treat it as read-only.
        return () => once.Value;
    }
}
