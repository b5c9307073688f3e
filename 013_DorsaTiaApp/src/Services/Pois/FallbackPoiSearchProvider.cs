/*
 * Chains two POI search providers, asking the first only when it supports the entity type. If that
 * call throws anything other than a cancellation the caller requested, the second provider is
 * asked instead. Kind and DisplayName come from the first provider alone. An unsupporting or
 * failing second provider yields an empty list rather than an exception.
 */
using DorsaTia.App.Services.Import;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Fragt zuerst die gewählte Quelle; fällt sie aus oder unterstützt den Typ nicht,
/// geht es mit der zweiten Quelle weiter.
/// </summary>
public sealed class FallbackPoiSearchProvider : IPoiSearchProvider
{
    private readonly IPoiSearchProvider _erste;
    private readonly IPoiSearchProvider _zweite;
    public FallbackPoiSearchProvider(IPoiSearchProvider erste, IPoiSearchProvider zweite) { _erste = erste; _zweite = zweite; }

    public PoiSearchSourceKind Kind => _erste.Kind;
    public string DisplayName => _erste.DisplayName;
    public bool Supports(PoiEntityType entityType) => _erste.Supports(entityType) || _zweite.Supports(entityType);

    /// <summary>Der Fehler der gewählten Quelle (auch wenn es mit der zweiten weiterging).</summary>
    public Exception? LastFailure { get; private set; }

    public async Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType entityType, double lat, double lon, double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        // Reset on every search so an error from an earlier call is not reported for this one; it
        // is set again only by the first provider's error or, if the second also throws, by the
        // second's.
        LastFailure = null;
        if (_erste.Supports(entityType))
        {
            // Cancellation requested through ct is rethrown, not treated as an outage, so it never
            // moves the search on to the second source.
            try { return await _erste.SearchAroundAsync(entityType, lat, lon, radiusMeters, maxResults, ct); }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception ex)
            {
                LastFailure = ex;
                DebugLog.Write($"POI-Suche: {_erste.DisplayName} fiel aus ({ex.Message}) — es geht mit {_zweite.DisplayName} weiter.");
            }
        }

        if (!_zweite.Supports(entityType)) return new List<PoiImportItem>();
        try { return await _zweite.SearchAroundAsync(entityType, lat, lon, radiusMeters, maxResults, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { LastFailure = ex; return new List<PoiImportItem>(); }
    }
}
