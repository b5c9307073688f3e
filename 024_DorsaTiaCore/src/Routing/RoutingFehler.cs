/*
 * Unbekannt (0) is the default; RouteZuLang is 1.
 */
namespace DorsaTia.Core.Routing;

public enum RoutingFehler
{
    Unbekannt,
    RouteZuLang,
}
