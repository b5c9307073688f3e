using System.Diagnostics;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using MapModeEnum = DorsaTia.Core.Maps.MapModeEnum;

namespace DorsaTia.Core.Licensing;

/// <summary>Diagnose/Fehlermeldung: eine Pro-Funktion wurde ohne eigenen Schluessel im FreeModus angefordert.</summary>
public sealed class ProLizenzErforderlichException : InvalidOperationException
{
    public ProLizenzErforderlichException(string dienst, RoutingTypeEnum art)
        : base("„" + dienst + "\" ist ein kostenpflichtiger Routing-Dienst und benoetigt eine Pro-Lizenz (oder einen eigenen Schluessel).")
    {
        // The service name and routing type are kept separately from the message text so callers
        // can react without parsing the text.
        Dienst = dienst;
        Art = art;
    }

    public string Dienst { get; }
    public RoutingTypeEnum Art { get; }
}

/// <summary>
/// Einzige Autoritaet ueber die Gating-Entscheidung: Pro schaltet Karten/Routing/Suche/Cloud/AI frei,
/// der FreeModus schaltet diese ab — ausser mit eigenem Schluessel.
/// </summary>
public static class ProFeatures
{
    /// <summary>Einzige Autoritaet ueber den PRO/FreeModus (alle anderen benutzen das).</summary>
    public static bool IsProValid => LicenseGate.IsProEdition;

    /// <summary>Wird gefeuert, wenn sich der PRO/FreeModus aendert.</summary>
    public static event EventHandler ProStateChanged;

    /// <summary>Loest <see cref="ProStateChanged"/> aus; Handler-Exceptions werden abgefangen, damit ein UI-Handler den App-Lauf nicht zerreisst.</summary>
    internal static void RaiseProStateChanged()
    {
        // The sender is null because the event is static. A throwing handler stops the remaining
        // handlers, but the exception is only logged.
        try { ProStateChanged?.Invoke(null, EventArgs.Empty); }
        catch (Exception ex) { Trace.WriteLine($"ProFeatures.ProStateChanged failed: {ex}", "Error"); }
    }

    /// <summary>Frei im FreeModus NUR mit eigenem Schluessel (Bring-your-own-key) — sonst Pro.</summary>
    public static bool IsAllowedWithOwnKey(string eigenerSchluessel) =>
        IsProValid || !string.IsNullOrWhiteSpace(eigenerSchluessel);

    /// <summary>Karten-Quelle ist Pro-gated (alle Online-Tile-/API-Provider; nur die lokalen Offline-Karten sind frei).</summary>
    public static bool IsProMapMode(MapModeEnum mapMode) => (int)mapMode switch
    {
        // Alle Online-Modi von Road bis Michelin; frei bleiben nur OfflineMap und OfflineMapNight.
        >= (int)MapModeEnum.Road and <= (int)MapModeEnum.Michelin => true,
        _ => false
    };

#if MODELS_MAPMODEENUM // Models.MapModeEnum bleibt aus dem Build (Wiederholung von Maps.MapModeEnum), damit auch diese Ueberladung.
    /// <summary>Overload fuer Models.MapModeEnum.</summary>
    public static bool IsProMapMode(Core.Models.MapModeEnum mapMode) => IsProMapMode((MapModeEnum)mapMode);
#endif

    /// <summary>Waehlbar? Pro immer, sonst nur Karten, die nicht Pro-gated sind.</summary>
    public static bool IsMapModeAllowed(MapModeEnum mapMode) =>
        IsProValid || !IsProMapMode(mapMode);

#if MODELS_MAPMODEENUM // Models.MapModeEnum bleibt aus dem Build (Wiederholung von Maps.MapModeEnum), damit auch diese Ueberladung.
    /// <summary>Overload fuer Models.MapModeEnum.</summary>
    public static bool IsMapModeAllowed(Core.Models.MapModeEnum mapMode) => IsMapModeAllowed((MapModeEnum)mapMode);
#endif

    /// <summary>Routing-Provider ist Pro-gated (alle ausser dem lokalen Valhalla und der Luftlinie).</summary>
    public static bool IsProRoutingType(RoutingTypeEnum routingType) => routingType switch
    {
        RoutingTypeEnum.Valhalla => false,
        RoutingTypeEnum.AsTheCrowFlies => false,
        _ => true
    };

    /// <summary>Der spezifische Schluessel, mit dem ein Pro-Provider entsperrt wird (null = kein Schluessel zugeordnet).</summary>
    public static string OwnKeyFor(RoutingTypeEnum routingType)
    {
        // Bing, BingTruck and Azure share the personal Azure key. Unlisted types return null and
        // stay locked without Pro.
        switch (routingType)
        {
            case RoutingTypeEnum.Bing:
            case RoutingTypeEnum.BingTruck:
            case RoutingTypeEnum.Azure:
                return MapApiKeys.PersonalAzureKey;
            case RoutingTypeEnum.Here:
                return MapApiKeys.PersonalHereKey;
            case RoutingTypeEnum.Google:
                return MapApiKeys.PersonalGoogleKey;
            case RoutingTypeEnum.GraphHopper:
                return MapApiKeys.PersonalGraphHopperKey;
        }
        return null;
    }

    /// <summary>Routen erlaubt? Pro immer, sonst Free-Provider oder eigener Schluessel des gewaehlten Providers.</summary>
    public static bool IsRoutingTypeAllowed(RoutingTypeEnum routingType) =>
        IsProValid || !IsProRoutingType(routingType) || IsAllowedWithOwnKey(OwnKeyFor(routingType));

    /// <summary>Only Pro-Valhalla may fall back to HERE (provider chain); free Valhalla never may.</summary>
    public static bool IsHereRoutingFallbackAllowed(RoutingTypeEnum profilAnbieter) =>
        IsProValid && profilAnbieter == RoutingTypeEnum.Valhalla;

    /// <summary>HERE-Karten-Fallback: nur mit Pro-Lizenz und Motion-Karte.</summary>
    public static bool IsHereMapFallbackAllowed(MapModeEnum profilKarte) => IsHereMapFallbackAllowed(profilKarte, IsProValid);

    /// <summary>Variante mit explizit uebergebenem Pro-Status.</summary>
    public static bool IsHereMapFallbackAllowed(MapModeEnum profilKarte, bool proLizenz) =>
        proLizenz && profilKarte is MapModeEnum.OfflineMap or MapModeEnum.OfflineMapNight;

    /// <summary>
    /// Vom Host gesetzter Provider, der meldet, ob Offline-Routing verfuegbar ist. Ohne Provider gilt false.
    /// </summary>
    public static Func<bool> OfflineRoutingAvailableProvider { get; set; }

    public static bool IsOfflineRoutingAvailable
    {
        get
        {
            // A missing provider or a throwing provider both count as unavailable, so gating fails
            // closed.
            try { return OfflineRoutingAvailableProvider?.Invoke() ?? false; }
            catch (Exception ex) { Trace.WriteLine($"ProFeatures.IsOfflineRoutingAvailable failed: {ex}", "Error"); return false; }
        }
    }

    /// <summary>Rundtour: erlaubt, wenn GraphHopper-Routing erlaubt ist oder Offline-Routing verfuegbar ist.</summary>
    public static bool IsRoundTripAllowed =>
        IsRoutingTypeAllowed(RoutingTypeEnum.GraphHopper) || IsOfflineRoutingAvailable;

    /// <summary>Vom Host gesetzter Provider, der meldet, ob lokale Hoehendaten vorhanden sind. Ohne Provider gilt false.</summary>
    public static Func<bool> ElevationDataLocalProvider { get; set; }

    /// <summary>True, wenn lokale Hoehendaten vorhanden sind.</summary>
    public static bool IsElevationDataLocal
    {
        get
        {
            // This fails closed like the offline routing check: no provider or an exception means
            // no local elevation data.
            try { return ElevationDataLocalProvider?.Invoke() ?? false; }
            catch (Exception ex) { Trace.WriteLine($"ProFeatures.IsElevationDataLocal failed: {ex}", "Error"); return false; }
        }
    }

    /// <summary>HoehenErmitteln: Pro ODER lokaler Hoehendatensatz (FreeModus).</summary>
    public static bool IsElevationAllowed => IsProValid || IsElevationDataLocal;

    /// <summary>Adress-Suche ueber Provider ist Pro-gated (lokale Suche bleibt frei).</summary>
    public static bool IsProSearchProvider(LocationSearchProviderEnum provider)
    {
        // Providers not listed here, including new ones, are free. This is the opposite default
        // from IsProRoutingType.
        switch (provider)
        {
            case LocationSearchProviderEnum.Nominatim:
            case LocationSearchProviderEnum.Google:
            case LocationSearchProviderEnum.GraphHopper:
                return true;
        }
        return false;
    }

    /// <summary>Such-Provider erlaubt? Pro immer, sonst nur nicht Pro-gated Provider.</summary>
    public static bool IsSearchProviderAllowed(LocationSearchProviderEnum provider) =>
        IsProValid || !IsProSearchProvider(provider);

    /// <summary>Cloud-Zugriff nur mit Pro.</summary>
    public static bool IsCloudAllowed => IsProValid;

    /// <summary>KI-Funktionen nur mit Pro.</summary>
    public static bool IsAiAllowed => IsProValid;
}
