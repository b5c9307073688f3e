using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Umhüllt einen <see cref="IRoutingProvider"/> mit seiner Routing-Art (<see cref="Art"/>) und
/// verweigert die Berechnung mit <see cref="ProLizenzErforderlichException"/>, wenn die Art für
/// den aktuellen Kunden nicht erlaubt ist. Abfragen (<see cref="IsAvailable"/>, <see cref="Name"/>,
/// <see cref="DisplayName"/>) reichen an den Innen-Anbieter weiter.
/// </summary>
public sealed class LizenzgeschuetzterAnbieter : IRoutingProvider
{
    /// <summary>
    /// Checked on every call, not cached, so a licence change takes effect without rebuilding the
    /// wrapper.
    /// </summary>
    private readonly Func<RoutingTypeEnum, bool> _darfRechnen;

    public LizenzgeschuetzterAnbieter(
        IRoutingProvider innen,
        RoutingTypeEnum art,
        Func<RoutingTypeEnum, bool>? darfRechnen = null)
    {
        Innen = innen ?? throw new ArgumentNullException(nameof(innen));
        Art = art;
        // Without an explicit check the global licence rules decide; a delegate can be passed in
        // to test the wrapper in isolation.
        _darfRechnen = darfRechnen ?? ProFeatures.IsRoutingTypeAllowed;
    }

    /// <summary>Der geschützte Anbieter, also der, an den eine erlaubte Berechnung geht.</summary>
    public IRoutingProvider Innen { get; }

    /// <summary>Die Routing-Art des geschützten Anbieters.</summary>
    public RoutingTypeEnum Art { get; }

    public string Name => Innen.Name;

    public string DisplayName => Innen.DisplayName;

    public bool IsAvailable => Innen.IsAvailable;

    /// <summary>
    /// Der Anbieter für den Ersatzweg. Bei <see cref="RoutingTypeEnum.Here"/> und erlaubtem
    /// HERE-Fallback für das Profil wird der Innen-Anbieter ungeschützt übergeben, sonst dieser
    /// geschützte Anbieter.
    /// </summary>
    public IRoutingProvider FuerFallback(RoutingTypeEnum profilAnbieter) =>
        Art == RoutingTypeEnum.Here && ProFeatures.IsHereRoutingFallbackAllowed(profilAnbieter)
            ? Innen
            : this;

    /// <summary>
    /// Ist dieser Anbieter für den aktuellen Kunden erlaubt? Ist er es nicht, verweigert
    /// <see cref="CalculateRouteAsync"/> die Berechnung.
    /// </summary>
    public bool DarfRechnen => _darfRechnen(Art);

    /// <summary>
    /// The licence check runs synchronously, so a refused type throws at the call rather than
    /// through the returned task.
    /// </summary>
    public Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // A refused call never reaches the inner provider, so it makes no request and does not see
        // the cancellation token.
        if (!_darfRechnen(Art))
        {
            throw new ProLizenzErforderlichException(Innen.DisplayName, Art);
        }

        // The inner task is returned directly, so its faults and cancellation surface unchanged.
        return Innen.CalculateRouteAsync(waypoints, options, cancellationToken);
    }
}
