/*
 * Chooses the routing backend: the integrated engine first, then Here when it is available with a
 * pro licence, otherwise Bisherig.
 */
namespace DorsaTia.Core.Routing;

public static class IntegratedRoutingFallback
{
    public enum Entscheidung
    {
        Integriert,
        Here,
        Bisherig
    }

    public static Entscheidung Entscheide(bool engineVerfuegbar, bool? routeAbgedeckt, bool hereVerfuegbar, bool proLizenz)
    {
        // Unknown coverage (null) counts as covered; only an explicit false skips the integrated
        // engine.
        if (engineVerfuegbar && routeAbgedeckt != false)
        {
            return Entscheidung.Integriert;
        }

        return NachFehlschlag(hereVerfuegbar, proLizenz);
    }

    public static Entscheidung NachFehlschlag(bool hereVerfuegbar, bool proLizenz)
    {
        if (hereVerfuegbar && proLizenz)
        {
            return Entscheidung.Here;
        }

        return Entscheidung.Bisherig;
    }
}
