using DorsaTia.App.Services.Pois;

namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// Ein Eintrag der Quellen-Leiste im POI-Dialog. Jede Suchart führt mit, ob sie gesperrt ist
/// (<see cref="IstGesperrt"/>) und ob sie kostenlos ist (<see cref="IstKostenlos"/>);
/// <see cref="ToString"/> liefert den Namen.
/// </summary>
public sealed class PoiQuellenEintrag
{
    public PoiQuellenEintrag(PoiSearchSourceKind kind, string name, bool gesperrt)
    {
        Kind = kind;
        Name = name;
        IstGesperrt = gesperrt;
    }

    public PoiSearchSourceKind Kind { get; }

    public string Name { get; }

    /// <summary>
    /// Only OpenStreetMap counts as free; every other source kind, including any added later, is
    /// treated as premium.
    /// </summary>
    public bool IstPremium => Kind != PoiSearchSourceKind.OpenStreetMap;

    public bool IstKostenlos => !IstPremium;

    /// <summary>Die Suchart ist im aktuellen Plan nicht frei.</summary>
    public bool IstGesperrt { get; }

    /// <summary>
    /// The list shows the name as the entry's text.
    /// </summary>
    public override string ToString() => Name;
}
