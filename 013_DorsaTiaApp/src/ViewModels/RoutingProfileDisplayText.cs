using Avalonia.Media.Imaging;
using DorsaTia.App.Localization;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Anzeigetexte fuer die Routing-Profil-Felder, getrennt vom gespeicherten Wert
/// (Anbieter-Code).
/// </summary>
public static class RoutingProfileDisplayText
{
    private static string L(string key) => Loc.Instance[key];

    private static string? Anbieter(RoutingTypeEnum t) => t switch
    {
        RoutingTypeEnum.Azure => "Azure-Maps",
        RoutingTypeEnum.Here => "HERE-Maps",
        RoutingTypeEnum.Google => "Google-Maps",
        RoutingTypeEnum.GraphHopper => "GraphHopper-Maps",
        _ => null
    };

    /// <summary>Vollname des Anbieters mit "Standard", fuer die Profil-Uebersicht und das Header-Summarium.</summary>
    public static string RoutingType(RoutingTypeEnum t)
    {
        // Only the four cloud providers get a name plus the "Standard" suffix; every other value
        // yields null here.
        var a = Anbieter(t);
        if (a != null) return a + " " + L("Rt_Type_Standard");
        // Every value other than Offline, including values added later, shows the straight-line
        // text.
        return t == RoutingTypeEnum.Valhalla ? L("Rt_Type_Offline") : L("Rt_Type_CrowFlies");
    }

    /// <summary>Vollname der Fortbewegung (z.B. Mit dem Motorrad), leer bei "Kein Wert".</summary>
    public static string TravelMode(TravelModeEnum m) =>
        m == TravelModeEnum.None ? string.Empty : L("Rt_ModeFull_" + m);

    /// <summary>Vollname der Optimierung (z.B. Die kuerzeste), fuer Uebersicht und Header.</summary>
    public static string Optimization(RoutingOptimizationEnum o) => L("Rt_OptFull_" + o);
}

/// <summary>
/// Eintrag einer Auswahlliste mit getrenntem gespeicherten Wert (Value, z.B. der
/// Anbieter-Code) und Anzeigetext (Display). Als record mit Wertgleichheit.
/// </summary>
public sealed record RpItem<T>(T Value, string Display);

/// <summary>Eintrag einer Icon-Auswahl: Dateiname, Anzeigetext und Bild.</summary>
public sealed record IconItem(string File, string Display, Bitmap Image);
