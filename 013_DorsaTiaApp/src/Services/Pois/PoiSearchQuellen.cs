using System;
using System.Collections.Generic;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Die Suchquellen der POI-Suche: Zuordnung zum Suchanbieter, Name und Freischaltung
/// an einer einzigen Stelle.
/// </summary>
public static class PoiSearchQuellen
{
    /// <summary>
    /// Vorgabe: mit gueltiger Lizenz HERE Maps, sonst OSM.
    /// </summary>
    public static PoiSearchSourceKind Vorgabe => ProFeatures.IsProValid
        ? PoiSearchSourceKind.HereMaps
        : PoiSearchSourceKind.OpenStreetMap;

    /// <summary>Die Suchquellen, in der Reihenfolge, in der sie in der Auswahlliste stehen.</summary>
    public static readonly IReadOnlyList<PoiSearchSourceKind> Alle = new[]
    {
        PoiSearchSourceKind.HereMaps,
        PoiSearchSourceKind.OpenStreetMap,
        PoiSearchSourceKind.AzureMaps,
        PoiSearchSourceKind.GoogleMaps,
    };

    /// <summary>Die Suchquelle als Suchanbieter.</summary>
    public static LocationSearchProviderEnum AlsSuchanbieter(PoiSearchSourceKind kind) => kind switch
    {
        PoiSearchSourceKind.OpenStreetMap => LocationSearchProviderEnum.Overpass,
        PoiSearchSourceKind.AzureMaps => LocationSearchProviderEnum.AzureMaps,
        PoiSearchSourceKind.GoogleMaps => LocationSearchProviderEnum.Google,
        _ => LocationSearchProviderEnum.HereMaps,
    };

    /// <summary>Ob die Suche nur mit gueltiger Lizenz erlaubt ist.</summary>
    public static bool BrauchtPro(PoiSearchSourceKind kind) =>
        ProFeatures.IsProSearchProvider(AlsSuchanbieter(kind));

    /// <summary>Ob diese Quelle genutzt werden darf.</summary>
    public static bool IstFreigeschaltet(PoiSearchSourceKind kind) =>
        ProFeatures.IsSearchProviderAllowed(AlsSuchanbieter(kind));

    /// <summary>Der feste Name der Quelle, nicht uebersetzt.</summary>
    public static string Name(PoiSearchSourceKind kind) => kind switch
    {
        PoiSearchSourceKind.OpenStreetMap => "OSM", // Anzeigename - unveraenderlich
        PoiSearchSourceKind.AzureMaps => "Azure Maps", // Marke
        PoiSearchSourceKind.GoogleMaps => "Google", // Marke
        _ => "HERE Maps", // Marke
    };

    /// <summary>
    /// Der Anzeigename - mit " (PRO)" dahinter, sobald die Quelle ohne gueltige Lizenz
    /// nicht genutzt werden kann.
    /// </summary>
    public static string Anzeigename(PoiSearchSourceKind kind) =>
        IstFreigeschaltet(kind) ? Name(kind) : Name(kind) + " (PRO)";

    /// <summary>Die Quelle zu einem angezeigten Namen (mit oder ohne "(PRO)"), sonst null.</summary>
    public static PoiSearchSourceKind? AusAnzeigename(string? name)
    {
        // The match is exact and uses the current licence state, so a name saved as "X (PRO)" no
        // longer matches once the source is unlocked.
        foreach (var kind in Alle)
        {
            if (string.Equals(Anzeigename(kind), name, StringComparison.Ordinal))
            {
                return kind;
            }
        }
        return null;
    }

    /// <summary>
    /// Was die Suche tatsaechlich nutzt: die gewuenschte Quelle, solange sie freigeschaltet ist -
    /// sonst OSM.
    /// </summary>
    public static PoiSearchSourceKind Freigeschaltet(PoiSearchSourceKind gewuenscht)
    {
        // OSM is the fallback for any locked source.
        return IstFreigeschaltet(gewuenscht) ? gewuenscht : PoiSearchSourceKind.OpenStreetMap;
    }
}
