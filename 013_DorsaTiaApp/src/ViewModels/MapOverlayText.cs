using System.Linq;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Reine Zeichenkettenberechnung fuer die Überlagerungen im Kartenfenster: nicht die
/// Provider-Bezeichnung, sondern ein kurzes Markenkuerzel ("Bing Maps"),
/// und bei der Fahrzeugmarke zusaetzlich das Modell;
/// String-Berechnung ohne UI/Netz/Datenbank.
/// </summary>
public static class MapOverlayText
{
    /// <summary>
    /// Empty or blank parts are dropped, so ("VW", "") gives "VW" with no trailing space.
    /// </summary>
    public static string VehicleSubtitle(string brand, string model)
        => string.Join(" ", new[] { brand, model }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();

    /// <summary>
    /// A missing value hides the label too, so no lone label is shown.
    /// </summary>
    public static string OptimizationSubtitle(string label, string value)
        => string.IsNullOrWhiteSpace(value) ? "" : (label + " " + value).Trim();

    public static string ProviderLogo(string mode)
    {
        if (string.IsNullOrEmpty(mode))
            return "";
        // Order matters: these Bing mode names carry no prefix, and any unknown mode falls through
        // to "OSM".
        if (mode == "Road" || mode == "Aerial" || mode == "AerialNoLabels" || mode.StartsWith("Bing", System.StringComparison.Ordinal))
            return "Bing Maps";
        if (mode.StartsWith("Azure", System.StringComparison.Ordinal))
            return "Azure Maps";
        if (mode.StartsWith("Google", System.StringComparison.Ordinal))
            return "Google Maps";
        if (mode.StartsWith("Here", System.StringComparison.Ordinal))
            return "HERE";
        if (mode == "TopPlus")
            return "TopPlus";
        if (mode == "NatGeo" || mode == "WorldTopoMap" || mode == "WorldMap" || mode == "Generic")
            return "ESRI";
        if (mode == "WaterColor")
            return "STADIA";
        return "OSM";
    }

    /// <summary>
    /// Tab-Reihenfolge durch die sichtbaren Bedienelemente: am Listenanfang beginnen,
    /// vorwaerts und rueckwaerts zyklisch weiter; -1 ohne sichtbare Elemente.
    /// </summary>
    public static int NextIndex(int count, int current, bool forward)
        => count <= 0 ? -1
         : current < 0 ? 0
         : forward ? (current + 1) % count : (current - 1 + count) % count;
}
