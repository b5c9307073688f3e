using System.Net.NetworkInformation;

namespace DorsaTia.Core.Allanex
{
#if ALLANEX_SPERRE_WIEDERHOLUNG // Wiederholung von AllanexSperre aus AllanexRegeln.cs (dort gebaut); bleibt aus dem Build.
    /// <summary>
    /// Warum Kurvendaten nicht versandt werden können – reiner Zustand.
    /// </summary>
    public enum AllanexSperre
    {
        /// <summary>
        /// Frei is 0, so an unset value means nothing blocks.
        /// </summary>
        Frei,
        KeineKurvendaten,
        KeinKurvenLayer,
        KeinOfflineRouting,
    }
#endif

    /// <summary>
    /// Welche Wegpunkte übernommen werden.
    /// </summary>
    public enum AllanexWegpunktTyp
    {
        /// <summary>
        /// The default, 0, takes both kinds.
        /// </summary>
        PoisUndRoutingOverlays,
        Pois,
        RoutingOverlays,
    }
}
