using DorsaTia.Core.Models;

namespace DorsaTia.Core.Licensing;

/// <summary>
/// Schaltet kostenpflichtige Routing-Dienste hinter den Schluesseln frei.
/// Frei benutzbar ist immer der lokale Offline-Motor (Valhalla) plus die Luftlinie —
/// alles andere braucht eine gueltige Pro-Lizenz ODER einen vom Nutzer selbst beschafften Schluessel.
/// </summary>
public static class PremiumDienste
{
    /// <summary>Gibt an, ob die Route ueber einen kostenpflichtigen Dienst laeuft.</summary>
    public static bool IstPremium(RoutingTypeEnum art) => ProFeatures.IsProRoutingType(art);

    /// <summary>
    /// Darf diese Route jetzt gestartet werden? Pro-Dienst nur mit Pro-Lizenz (<see cref="ProFeatures.IsProValid"/>)
    /// oder wenn der passende Schluessel selbst hinterlegt ist.
    /// </summary>
    public static bool DarfRouten(RoutingTypeEnum art) => ProFeatures.IsRoutingTypeAllowed(art);

    /// <summary>Frei im FreeModus NUR mit eigenem Dienst-Schluessel (BYO-Key); sonst Pro (−> <see cref="ProFeatures.IsAllowedWithOwnKey"/>).</summary>
    public static bool MitEigenemSchluesselErlaubt(string eigenerSchluessel) =>
        ProFeatures.IsAllowedWithOwnKey(eigenerSchluessel);

    /// <summary>Dienste, die ohne Lizenz und ohne Schluessel frei sind (Offline-Motor und Luftlinie).</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<RoutingTypeEnum> OhneLizenz =
        new[] { RoutingTypeEnum.Valhalla, RoutingTypeEnum.AsTheCrowFlies };
}
